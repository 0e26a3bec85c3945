namespace SpecimenDotnetproject {
    public class ButtonConfigForm : System.Windows.Forms.Form {
    }
}
