/*
 * Stores a stream or string under a file name in documents, reports success as a bool, gives the
 * PDF path and checks existence.
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace BridgeApp.Service
{
    public interface IStoreFile
    {
        bool storeStreamInDocuments(string filename, MemoryStream stream);

        bool storeStringInDocuments(string filename, string content);

        string getPDFDocumentsPath();

        bool checkIfFileExists(string filename);
    }
}
