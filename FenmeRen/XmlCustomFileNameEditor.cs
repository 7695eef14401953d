/*
 * Supplies the property-grid file picker for an image item's file name, presetting the open dialog
 * to common image formats with an all-files fallback.
 */
using System.Windows.Forms.Design;


namespace FenmeRen
{
    class XmlCustomFileNameEditor : FileNameEditor
    {
        protected override void InitializeDialog(System.Windows.Forms.OpenFileDialog openFileDialog)
        {
            base.InitializeDialog(openFileDialog);
            openFileDialog.Filter = "jpg files (*.jpg)|*.jpg|bmp files (*.bmp)|*.bmp|tiff files (*.tiff)|*.tiff|gif files (*.gif)|*.gif|png files (*.png)|*.png|All files (*.*)|*.*";
            openFileDialog.Title = "Select Image File";
        }
    }
}
