namespace SpecimenDotnetproject {
    public class PadFileOperationForm : System.Windows.Forms.Form {
    }
}
