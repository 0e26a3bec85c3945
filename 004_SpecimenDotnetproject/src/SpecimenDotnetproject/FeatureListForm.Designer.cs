namespace SpecimenDotnetproject {
    public partial class FeatureListForm : System.Windows.Forms.Form {
    }
}
