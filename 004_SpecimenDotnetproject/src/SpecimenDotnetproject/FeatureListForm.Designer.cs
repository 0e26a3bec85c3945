namespace SpecimenDotnetproject {
    public class FeatureListForm : System.Windows.Forms.Form {
    }
}
