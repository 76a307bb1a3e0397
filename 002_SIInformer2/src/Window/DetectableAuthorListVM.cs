/*
 * Keeps the list of addresses being checked as candidate authors in a BindingList that the UI
 * binds through OutputCollection. Add rejects an address already present, matching it without
 * regard to case against either an entry's starting address or its inner author's URL, so repeated
 * imports don't create duplicates. Each DetectableAuthor starts as AnalyzeWait and later gets a
 * status and an Author object. Its Name shows the raw address until an author is attached. Every
 * method that changes the list raises a change notice for OutputCollection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Logic;
using NLog;
using SIInformer2.Utils;

namespace SIInformer2.Window
{
    public class DetectableAuthorListVM : BindableObject
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();


        private BindingList<DetectableAuthor> _list = new BindingList<DetectableAuthor>();
        public DetectableAuthorListVM()
        {
        }

        public BindingList<DetectableAuthor> OutputCollection
        {
            get { return _list; }
        }

        /// <summary>
        /// Returns the new entry, or null when FromUrl finds the address already listed; callers
        /// use null to tell that a duplicate was skipped.
        /// </summary>
        public DetectableAuthor Add(string url)
        {
            if (FromUrl(url) == null)
            {
                var detectableAuthor = new DetectableAuthor() {CreatedUrl = url};
                _list.Add(detectableAuthor);
                _log.Trace("Адрес {0} добавлен",url);
                RaisePropertyChanged("OutputCollection");
                return detectableAuthor;
            }
            _log.Trace("Адрес {0} пропущен. Повтор адреса", url);
            return null;
        }

        /// <summary>
        /// Only a newly added entry gets an Author, filled with the given name and comment and a
        /// one-element tag array holding the category. A duplicate address leaves the existing
        /// entry untouched.
        /// </summary>
        public void Add(string url, string name, string category, string comment)
        {
            var detectableAuthor = Add(url);
            if (detectableAuthor != null)
            {
                detectableAuthor.InnerAuthor = Author.Get();
                detectableAuthor.InnerAuthor.Name = name;
                detectableAuthor.InnerAuthor.Properties.Tags = new[]{category};
                detectableAuthor.InnerAuthor.Properties.Comment = comment;
            }
        }

        public void Clear()
        {
            _list.Clear();
            RaisePropertyChanged("OutputCollection");
        }

        public void Remove(DetectableAuthor author)
        {
            _list.Remove(author);
            RaisePropertyChanged("OutputCollection");
        }

        /// <summary>
        /// Orders by status enum value first, then by Name ignoring case. For example, two entries
        /// of equal status named "beta" and "Alpha" end up as Alpha, beta. The sorted items go into
        /// a new BindingList, so anything holding the old collection must re-read OutputCollection
        /// after the notice.
        /// </summary>
        public void Sort()
        {
            var tempList = new List<DetectableAuthor>(_list);
            tempList.Sort((x, y) => x.DetectableAuthorType<y.DetectableAuthorType ? -1: x.DetectableAuthorType>y.DetectableAuthorType ? 1 : String.Compare(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase));
            _list = new BindingList<DetectableAuthor>(tempList);
            RaisePropertyChanged("OutputCollection");
        }

        /// <summary>
        /// Returns a fresh list, so callers may remove entries from this view model while iterating
        /// the result.
        /// </summary>
        public List<DetectableAuthor> GetList(DetectableAuthorType detectableAuthorType)
        {
            var retList = new List<DetectableAuthor>();
            foreach (var author in _list)
            {
                if (author.DetectableAuthorType == detectableAuthorType)
                {
                    retList.Add(author);
                }
            }
            return retList;
        }

        public int GetCount()
        {
            return _list.Count;
        }

        /// <summary>
        /// Compares against the inner author's URL when one is attached, and also against
        /// CreatedUrl, both ignoring case.
        /// </summary>
        private DetectableAuthor FromUrl(string url)
        {
            foreach (var author in _list)
            {
                if (author.InnerAuthor != null && String.Compare(author.InnerAuthor.URL, url,StringComparison.InvariantCultureIgnoreCase) == 0)
                    return author;
                if (String.Compare(author.CreatedUrl, url, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return author;
            }
            return null;
        }
    }

    public class DetectableAuthor : BindableObject
    {
        private Author _innerAuthor;

        public string CreatedUrl { get; set; }

        /// <summary>
        /// Shows the attached author's name, or the address the entry was created from while no
        /// author is attached.
        /// </summary>
        public string Name
        {
            get
            {
                if (InnerAuthor != null)
                    return InnerAuthor.Name;
                return CreatedUrl;
            }
        }

        /// <summary>
        /// New entries start out waiting for analysis; the setter below raises a notice only when
        /// the value really changes.
        /// </summary>
        private DetectableAuthorType _detectableAuthorType = DetectableAuthorType.AnalyzeWait;

        public DetectableAuthorType DetectableAuthorType
        {
            get { return _detectableAuthorType; }
            set
            {
                if (value != _detectableAuthorType)
                {
                    _detectableAuthorType = value;
                    RaisePropertyChanged("DetectableAuthorType");
                }
            }
        }

        public Author InnerAuthor
        {
            get { return _innerAuthor; }
            // Also raises Name, because Name is derived from the inner author.
            set
            {
                if (value != _innerAuthor)
                {
                    _innerAuthor = value;
                    RaisePropertyChanged("InnerAuthor");
                    RaisePropertyChanged("Name");
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
