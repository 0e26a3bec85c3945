namespace SpecimenDotnetproject {
    public partial class SetSignatureRectangleForm : System.Windows.Forms.Form {
    }
}
