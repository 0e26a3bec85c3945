namespace SpecimenDotnetproject {
    public partial class PadFileOperationForm : System.Windows.Forms.Form {
    }
}
