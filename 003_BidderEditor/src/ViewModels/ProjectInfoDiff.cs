/*
 * Row models for a comparison view that places a project's old values beside its new ones and
 * labels each row. BaseDiff supplies the shared Name and DiffType. Each subclass adds its own
 * old/new string pairs, and the meta rows also keep a Src reference to a model object. Every
 * setter returns early when the value is unchanged and otherwise raises change notification.
 * Setters of the old/new values that ChangedState compares also raise ChangedState, so a bound
 * label recomputes; ChangedState yields "无更新" when the compared values match and "有更新" otherwise.
 */
using System;
using Core.Model;

namespace BidderEditor.ViewModels
{
    /// <summary>
    /// Shared part of every diff row. Name is the row label, and in the meta subclasses it also
    /// serves as the current name that ChangedState compares with OldName. DiffType is an integer
    /// code kept exactly as assigned.
    /// </summary>
    public class BaseDiff : NotifyModel
    {
        private string _name;
        public string Name { get => _name;
            set
            {
                // Ordinal comparison means "a" and "A" count as different and raise a
                // notification, while two nulls count as equal and raise nothing.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        private int _diffType;

        /// <summary>
        /// No range is checked here; any integer is stored and announced if it differs from the
        /// current one.
        /// </summary>
        public int DiffType
        {
            get => _diffType;
            set
            {
                if (_diffType == value)
                {
                    return;
                }

                _diffType = value;
                OnPropertyChanged(nameof(DiffType));
            }
        }
    }
    /// <summary>
    /// A single project field shown as an old and a new string value.
    /// </summary>
    public class ProjectInfoDiff : BaseDiff
    {
        private string _oldValue;

        public string OldValue
        {
            get => _oldValue;
            set
            {
                if (string.Equals(_oldValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                _oldValue = value;
                // ChangedState is raised before the property itself, so a label bound to it
                // updates whenever either side of the pair changes.
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(OldValue));
            }
        }

        private string _newValue;

        public string NewValue
        {
            get => _newValue;
            set
            {
                if (string.Equals(_newValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _newValue = value;
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(NewValue));
            }
        }

        public string ChangedState
        {
            get
            {
                // This is plain ordinal string equality, so two nulls count as unchanged, while
                // null against an empty string counts as changed. For example, "100" against "100"
                // gives "无更新", and "100" against "120" gives "有更新".
                if (OldValue == NewValue)
                {
                    return ("无更新");
                }
                return ("有更新");
            }
        }

    }
    /// <summary>
    /// Row for one bid-file entry (文件组成), with fileId identifying the entry and Src holding the
    /// model object it describes.
    /// </summary>
    public class BiddingDocMetaDiff:BaseDiff
    {
        private string _fileId;
        public string fileId
        {
            get => _fileId;
            set
            {
                if (string.Equals(_fileId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fileId = value;
                OnPropertyChanged(nameof(fileId));
            }
        }

        private string _oldName;

        public string OldName
        {
            get => _oldName;
            set
            {
                if (string.Equals(_oldName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _oldName = value;
                // Changing the old name can flip the label, so ChangedState is announced along
                // with OldName.
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(OldName));
            }
        }

        private string _oldFileType;

        public string OldFileType
        {
            get => _oldFileType;
            set
            {
                if (string.Equals(_oldFileType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _oldFileType = value;
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(OldFileType));
            }
        }

        private string _newFileType;

        public string NewFileType
        {
            get => _newFileType;
            set
            {
                if (string.Equals(_newFileType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _newFileType = value;
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(NewFileType));
            }
        }

        private 文件组成 _src;
        public 文件组成 Src
        {
            get => _src;
            set
            {
                // Equals(object, object) treats two nulls as equal and otherwise defers to the
                // type's Equals method, which is reference identity when the type does not
                // override it.
                if (Equals(_src, value))
                {
                    return;
                }
                _src = value;
                OnPropertyChanged(nameof(Src));
            }
        }

        public string ChangedState
        {
            get
            {
                // The current name is the inherited Name rather than a separate NewName. Both the
                // file-type pair and the name pair must match for "无更新", so a rename with an
                // unchanged type still gives "有更新".
                if (OldFileType == NewFileType && OldName == Name)
                {
                    return ("无更新");
                }
                return ("有更新");
            }
        }
    }
    /// <summary>
    /// Same shape as BiddingDocMetaDiff, except that the pair compared besides the name is the data
    /// type, and Src is a 开标信息 object.
    /// </summary>
    public class ChantMetaDiff : BaseDiff
    {
        private string _fileId;
        public string fileId
        {
            get => _fileId;
            set
            {
                if (string.Equals(_fileId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fileId = value;
                OnPropertyChanged(nameof(fileId));
            }
        }

        private string _oldName;

        public string OldName
        {
            get => _oldName;
            set
            {
                if (string.Equals(_oldName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _oldName = value;
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(OldName));
            }
        }

        private string _oldDataType;

        public string OldDataType
        {
            get => _oldDataType;
            set
            {
                if (string.Equals(_oldDataType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _oldDataType = value;
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(OldDataType));
            }
        }

        private string _newDataType;

        public string NewDataType
        {
            get => _newDataType;
            set
            {
                if (string.Equals(_newDataType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _newDataType = value;
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(NewDataType));
            }
        }

        private 开标信息 _src;
        public 开标信息 Src
        {
            get => _src;
            set
            {
                if (Equals(_src, value))
                {
                    return;
                }
                _src = value;
                OnPropertyChanged(nameof(Src));
            }
        }

        public string ChangedState
        {
            get
            {
                // All three checks must hold: OldDataType equals NewDataType, and OldName equals
                // the inherited Name. For example, equal types with OldName "A" and Name "B" give
                // "有更新".
                if (OldDataType == NewDataType && OldName == Name)
                {
                    return ("无更新");
                }
                return ("有更新");
            }
        }
    }
    /// <summary>
    /// Row for one review item (评审项目), holding the item name and the sub-item name as old/new
    /// pairs.
    /// </summary>
    public class ReviewItemMetaDiff : BaseDiff
    {
        private string _fileId;
        public string fileId
        {
            get => _fileId;
            set
            {
                if (string.Equals(_fileId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fileId = value;
                OnPropertyChanged(nameof(fileId));
            }
        }

        private string _oldName;

        public string OldName
        {
            get => _oldName;
            set
            {
                if (string.Equals(_oldName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _oldName = value;
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(OldName));
            }
        }

        private string _newName;

        public string NewName
        {
            get => _newName;
            set
            {
                if (string.Equals(_newName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _newName = value;
                OnPropertyChanged(nameof(NewName));
            }
        }

        private string _oldSubName;

        public string OldSubName
        {
            get => _oldSubName;
            set
            {
                if (string.Equals(_oldSubName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _oldSubName = value;
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(OldSubName));
            }
        }

        private string _newSubName;

        public string NewSubName
        {
            get => _newSubName;
            set
            {
                if (string.Equals(_newSubName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _newSubName = value;
                OnPropertyChanged(nameof(ChangedState));
                OnPropertyChanged(nameof(NewSubName));
            }
        }


        private 评审项目 _src;
        public 评审项目 Src
        {
            get => _src;
            set
            {
                if (Equals(_src, value))
                {
                    return;
                }
                _src = value;
                OnPropertyChanged(nameof(Src));
            }
        }

        public string ChangedState
        {
            get
            {
                // The sub-item pair is compared directly, and OldName is compared with the
                // inherited Name. NewName does not take part in this result. For example,
                // OldSubName "x" against NewSubName "y" gives "有更新" even when the names match.
                if (OldSubName == NewSubName && OldName == Name)
                {
                    return ("无更新");
                }
                return ("有更新");
            }
        }
    }
}
