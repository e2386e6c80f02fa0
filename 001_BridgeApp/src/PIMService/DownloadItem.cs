/*
 * Holds one downloadable entry: the constructor stores an id, a name and a url once, and read-only
 * properties hand them back unchanged.
 */
namespace BridgeApp.PIMService
{
    public class DownloadItem
    {
        #region Attributes
        private string _id;
        private string _name;
        private string _url;
        #endregion

        /// <summary>
        /// Values are stored exactly as passed; no null check or url building happens here.
        /// </summary>
        public DownloadItem(string id, string name, string url)
        {
            this._id = id;
            this._name = name;
            this._url = url;
        }

        #region Properties

        public string ID
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Url
        {
            get { return _url; }
        }
        #endregion
    }
}
