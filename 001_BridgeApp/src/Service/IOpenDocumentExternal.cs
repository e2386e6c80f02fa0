/*
 * Opens a PDF file by its name and returns no result.
 */
namespace BridgeApp.Service
{
    public interface IOpenDocumentExternal
    {
        void OpenPdfFileByName(string filename);
    }
}
