/*
 * Filesystem entry that can act as a tree node. Directories get an empty child collection to fill,
 * while files keep SubDirectory null. Parent starts null and is left for the caller to link.
 */
using CommsLibNetX;
using static DXM.Device;
using static Protocols.DXMMessage;

namespace DXMTool
{
    public class VerboseFilesystemPresenter : FileSystemEntry
    {
        public AsyncObservableCollection<VerboseFilesystemPresenter> SubDirectory { get; private set; }
        public VerboseFilesystemPresenter Parent { get; set; }

        public VerboseFilesystemPresenter(FileSystemAttributes attrib, string dateModified, string timeModfied,
                string filename, string parent)
                : base(attrib, dateModified, timeModfied, filename, parent)
        {
            Parent = null;

            if (IsDirectory)
            {
                SubDirectory = new AsyncObservableCollection<VerboseFilesystemPresenter>();
            }
        }

        /// <summary>
        /// Copies an existing entry's raw fields into a new node, passing its AbsolutePath as the
        /// parent argument.
        /// </summary>
        public VerboseFilesystemPresenter(FileSystemEntry entry)
                : base(entry.RawAttributes, entry.DateModified, entry.TimeModified, entry.Name, entry.AbsolutePath)
        {
            Parent = null;

            if (IsDirectory)
            {
                SubDirectory = new AsyncObservableCollection<VerboseFilesystemPresenter>();
            }
        }
    }
}
