/*
 * Base for items shown in the storage tree. Each wraps an XML element and reads its "name"
 * attribute once into Name. Name, IsDirty, IsSelected and IsEditing raise PropertyChanged only
 * when their value actually changes. Renaming marks the item dirty, and an item becoming dirty
 * also sets Storage.IsDirty, so a single edit reaches the global flag without the caller setting
 * it.
 */
using System.ComponentModel;
using System.Xml.Linq;

namespace ZendeTia
{
    // base of the items of the storage tree: an xml element with a name that can be edited, selected and saved
    public abstract class EditingBase : INotifyPropertyChanged
    {
        private string name;
        private bool isDirty;
        private bool isSelected;
        private bool isEditing;

        protected EditingBase(XElement storageElement)
        {
            StorageElement = storageElement;
            // A missing attribute gives a null name; setting Name later does not change the
            // attribute in this class.
            name = (string)storageElement.Attribute("name");
        }

        public XElement StorageElement { get; private set; }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                    IsDirty = true;
                }
            }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    // Only the change to true is passed on; clearing an item's flag leaves
                    // Storage.IsDirty unchanged.
                    if (value)
                    {
                        Storage.IsDirty = true;
                    }
                    NotifyPropertyChanged("IsDirty");
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (isEditing != value)
                {
                    isEditing = value;
                    NotifyPropertyChanged("IsEditing");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
