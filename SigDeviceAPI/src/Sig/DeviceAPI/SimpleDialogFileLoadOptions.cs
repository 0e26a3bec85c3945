/*
 * Choose between reusing a file already on the pad or uploading it again: SelectExistingFileOnPad
 * is 0 and LoadNewFileToPad is 1.
 */
namespace Sig.DeviceAPI
{
    public enum SimpleDialogFileLoadOptions
    {
        SelectExistingFileOnPad,
        LoadNewFileToPad
    }
}
