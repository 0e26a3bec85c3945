namespace SpecimenDotnetproject {
    public partial class PromoScreenForm : System.Windows.Forms.Form {
    }
}
