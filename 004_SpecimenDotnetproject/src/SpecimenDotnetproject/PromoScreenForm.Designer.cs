namespace SpecimenDotnetproject {
    public class PromoScreenForm : System.Windows.Forms.Form {
    }
}
