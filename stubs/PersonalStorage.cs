// Stand-in for the mailbox storage part of Aspose.Email (Aspose.Email.Storage.Pst), which needs
// a paid licence. It keeps a mailbox as plain XML, not as a real PST: the root element
// <mailbox> is the root folder, each <folder> has a DisplayName and a ContainerClass, and each
// <message> has a MessageClass and one child element per property. README.md shows an example.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public class PersonalStorage : IDisposable
    {
        string path;
        XElement root;
        internal bool changed = false;

        PersonalStorage(string path, XElement root)
        {
            this.path = path;
            this.root = root;
        }

        /// <summary>
        /// Opens a mailbox file. A file that is not such a mailbox throws.
        /// </summary>
        public static PersonalStorage FromFile(string path)
        {
            XElement root = XElement.Load(path);
            if (root.Name != "mailbox")
                throw new InvalidDataException(path + " is not a mailbox file.");
            return new PersonalStorage(path, root);
        }

        /// <summary>
        /// Creates a new mailbox file with an empty root folder, written at once.
        /// </summary>
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            PersonalStorage storage = new PersonalStorage(path, new XElement("mailbox", new XAttribute("DisplayName", "Root"), new XAttribute("ContainerClass", string.Empty)));
            storage.root.Save(path);
            return storage;
        }

        /// <summary>
        /// The root folder. After Dispose it is null.
        /// </summary>
        public FolderInfo RootFolder
        {
            get { return root == null ? null : new FolderInfo(this, root); }
        }

        public MapiMessage ExtractMessage(MessageInfo messageInfo)
        {
            return new MapiMessage(messageInfo.element);
        }

        /// <summary>
        /// Writes back what was added since the file was opened or created, and closes it.
        /// </summary>
        public void Dispose()
        {
            if (root != null && changed)
                root.Save(path);
            root = null;
        }
    }

    public class FolderInfo
    {
        PersonalStorage storage;
        XElement element;

        internal FolderInfo(PersonalStorage storage, XElement element)
        {
            this.storage = storage;
            this.element = element;
        }

        public string DisplayName
        {
            get { return (string)element.Attribute("DisplayName"); }
        }

        public string ContainerClass
        {
            get { return (string)element.Attribute("ContainerClass"); }
        }

        public int ContentCount
        {
            get { return element.Elements("message").Count(); }
        }

        /// <summary>
        /// The folder's path from the root, such as "\Root\Contacts\Work".
        /// </summary>
        public string RetrieveFullPath()
        {
            return string.Concat(element.AncestorsAndSelf().Reverse().Select(x => "\\" + (string)x.Attribute("DisplayName")));
        }

        public MessageInfoCollection GetContents()
        {
            return GetContents(0, int.MaxValue);
        }

        public MessageInfoCollection GetContents(bool includeAll)
        {
            return GetContents();
        }

        public MessageInfoCollection GetContents(int skip, int count)
        {
            MessageInfoCollection collection = new MessageInfoCollection();
            collection.AddRange(element.Elements("message").Skip(skip).Take(count).Select(x => new MessageInfo(x)));
            return collection;
        }

        public FolderInfoCollection GetSubFolders()
        {
            FolderInfoCollection collection = new FolderInfoCollection();
            collection.AddRange(element.Elements("folder").Select(x => new FolderInfo(storage, x)));
            return collection;
        }

        /// <summary>
        /// The subfolder with that display name, or null when there is none.
        /// </summary>
        public FolderInfo GetSubFolder(string name, bool ignoreCase)
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return GetSubFolders().Find(x => string.Equals(x.DisplayName, name, comparison));
        }

        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            XElement folder = new XElement("folder", new XAttribute("DisplayName", name), new XAttribute("ContainerClass", containerClass ?? string.Empty));
            element.Add(folder);
            storage.changed = true;
            return new FolderInfo(storage, folder);
        }

        public void AddMapiMessageItem(MapiMessage item)
        {
            AddMessage(item);
        }

        public void AddMessage(MapiMessage message)
        {
            element.Add(message.ToXml());
            storage.changed = true;
        }
    }

    public class FolderInfoCollection : List<FolderInfo>
    {
    }

    public class MessageInfo
    {
        internal XElement element;

        internal MessageInfo(XElement element)
        {
            this.element = element;
        }

        public string MessageClass
        {
            get { return (string)element.Attribute("MessageClass"); }
        }
    }

    public class MessageInfoCollection : List<MessageInfo>
    {
    }
}
