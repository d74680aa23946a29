/*
 * A bundle panel that runs the base initialization and then loads the bundle named GuiTextures.
 */
namespace App.RaceResults
{
    public class GuiTexturesPanel : i.BundlePanel
    {
        protected override void OnInitialize()
        {
            base.OnInitialize();
            LoadBundle("GuiTextures");
        }
    }
}
