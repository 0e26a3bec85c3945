namespace SpecimenDotnetproject {
    public class SetSignatureRectangleForm : System.Windows.Forms.Form {
    }
}
