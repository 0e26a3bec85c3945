namespace SpecimenDotnetproject {
    public partial class ButtonConfigForm : System.Windows.Forms.Form {
    }
}
