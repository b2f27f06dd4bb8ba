using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using System.Linq;
using AutoMate.Plugins.Email.Core;

namespace AutoMate.Plugins.Email.Exchange
{
    public partial class ExchangeClient : IExchange
    {
        /// <summary>
        /// Gets all of the sub folders for a given parent folder, appending 
        /// the subfolder name to the current parent folder in a path structure. 
        /// i.e. TopFolder would be /Inbox whereas if TopFolder has a subfolder 
        /// called SecondFolder, SecondFolder would be reported as 
        /// /Inbox/SecondFolder pointing us directly to SecondFolder automatically.
        /// </summary>
        /// <param name="fID">Top folder to start from</param>
        /// <param name="parentFolder">Path of the top folder</param>
        /// <param name="folders">List that receives the folder paths</param>
        private void GetSubFolders(FolderId fID, string parentFolder, List<string> folders)
        {
            // We want to include up to 1000 folders; this 
            // should be plenty.
            var view = new FolderView(1000);

            // We only want to add the displaynames to this folder.
            view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
            // DisplayName is needed to build each path, and the Id from IdOnly is passed to the
            // recursive call; nothing else is fetched.
            view.PropertySet.Add(FolderSchema.DisplayName);

            // We only want to show the current folders, not deep into their subfolders.
            view.Traversal = FolderTraversal.Shallow;

            // Find all of the folders immediately underneath the 
            // given ParentFolder.
            var result = Service.FindFolders(fID, view);
            
            // All of the folders found.
            foreach(var f in result.Folders)
            {
                // We always add the current folder as 
                // we dont know how many subfolders it may have, or if
                // it has any at all.
                var path = string.Format("{0}/{1}", parentFolder, f.DisplayName);
                // The parent is added before recursing, so paths come out depth-first with each
                // folder listed ahead of its children, e.g. "/Inbox/A" and then "/Inbox/A/B". The
                // 1000 limit applies to each folder's direct children, not to the whole list.
                folders.Add(path);

                // We'll go down into this top-level folder to catpure
                // subfolders that it may have.
                GetSubFolders(f.Id, path, folders);
            }
        }
    }
}
