using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace Logic
{
    [Serializable]
    public class Author : BindableObject
    {
        private bool _isNew;
        private bool _isRemove;
        private string _name = "";
        private AuthorProperties _properties;
        private bool _requiredSave;
        private DateTime _updateDateTime;

        public Author()
        {
            URL = "";
            Texts = new BindingList<AuthorText>();
            Properties = new AuthorProperties();
            RequiredSave = true;
        }

        /// <summary> a new empty author </summary>
        public static Author Get()
        {
            return new Author();
        }

        /// <summary> a new author for that address, before its page is read </summary>
        public static Author GetFromUrl(string url)
        {
            return new Author {Name = url, URL = url};
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    RequiredSave = true;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string URL { get; set; }

        public BindingList<AuthorText> Texts { get; set; }

        /// <summary>
        /// Turned false, it marks every text of the author read.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                if (value != _isNew)
                {
                    if (!value)
                    {
                        foreach (AuthorText text in Texts)
                        {
                            text.IsNew = false;
                        }
                    }
                    _isNew = value;
                    RequiredSave = true;
                    RaisePropertyChanged("IsNew");
                }
            }
        }

        /// <summary>
        /// A removed author stays in the list, so that sync carries the removal to other computers.
        /// </summary>
        public bool IsRemove
        {
            get { return _isRemove; }
            set
            {
                if (value != _isRemove)
                {
                    _isRemove = value;
                    RequiredSave = true;
                    RaisePropertyChanged("IsRemove");
                }
            }
        }

        public DateTime UpdateDateTime
        {
            get { return _updateDateTime; }
            set
            {
                if (value != _updateDateTime)
                {
                    _updateDateTime = value;
                    RequiredSave = true;
                    RaisePropertyChanged("UpdateDateTime");
                }
            }
        }

        public AuthorProperties Properties
        {
            get { return _properties; }
            set
            {
                if (_properties != null)
                {
                    _properties.PropertyChanged -= PropertiesPropertyChanged;
                }
                _properties = value;
                _properties.PropertyChanged += PropertiesPropertyChanged;
            }
        }

        /// <summary>
        /// Set by every change that must be saved; each such change also records ChangeDateTime.
        /// </summary>
        [XmlIgnore]
        public bool RequiredSave
        {
            get { return _requiredSave; }
            set
            {
                _requiredSave = value;
                if (value)
                {
                    ChangeDateTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// The time of the last change to be saved: of two copies of an author, sync keeps the one
        /// changed last. Declared last, so loading restores it after the setters above have run.
        /// </summary>
        public DateTime ChangeDateTime { get; set; }

        public void Remove()
        {
            IsRemove = true;
        }

        private void PropertiesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsRenamed")
            {
                RequiredSave = true;
            }
            RaisePropertyChanged("Properties");
        }

        /// <summary>
        /// Merges a freshly parsed copy of this author: texts are matched by RelativeURL; new and
        /// changed texts become new with their IsNewFlags, and texts gone from the page go. The
        /// author's own name stays. Runs on the dispatcher's thread, since the lists are bound to
        /// the views. True when something is new.
        /// </summary>
        public bool UniteInfo(Author updated, Dispatcher dispatcher, bool commentControl)
        {
            bool isUpdated = false;
            Action unite = () => isUpdated = Unite(updated, commentControl);
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                unite();
            }
            else
            {
                dispatcher.Invoke((Delegate) unite);
            }
            return isUpdated;
        }

        private bool Unite(Author updated, bool commentControl)
        {
            DateTime now = DateTime.Now;
            bool isUpdated = false;
            var texts = new List<AuthorText>();
            foreach (AuthorText text in updated.Texts)
            {
                AuthorText old = FindText(text.RelativeURL);
                IsNewFlags flags;
                if (old == null)
                {
                    old = text;
                    flags = IsNewFlags.NewText;
                }
                else
                {
                    flags = old.Unite(text, commentControl);
                }
                if (flags != IsNewFlags.None)
                {
                    old.IsNewFlags = old.IsNew ? old.IsNewFlags | flags : flags;
                    old.IsNew = true;
                    old.UpdateDateTime = now;
                    isUpdated = true;
                }
                texts.Add(old);
            }

            bool sameList = texts.Count == Texts.Count;
            for (int i = 0; sameList && i < texts.Count; i++)
            {
                sameList = ReferenceEquals(texts[i], Texts[i]);
            }
            if (!sameList)
            {
                Texts = new BindingList<AuthorText>(texts);
                RequiredSave = true;
                RaisePropertyChanged("Texts");
            }

            Properties.LastAttemptUpdateDateTime = now;
            if (isUpdated)
            {
                IsNew = true;
                UpdateDateTime = now;
                RequiredSave = true;
            }
            return isUpdated;
        }

        private AuthorText FindText(string relativeUrl)
        {
            foreach (AuthorText text in Texts)
            {
                if (text.RelativeURL == relativeUrl)
                {
                    return text;
                }
            }
            return null;
        }
    }
}
