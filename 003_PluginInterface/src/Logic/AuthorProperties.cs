/*
 * Holds one author's settings and check state: parser, creation and last-attempt times, cache
 * choice, comment, ignore flag, tags and warnings. Cached, Comment, IsIgnored, IsRenamed, Tags and
 * Warnings raise PropertyChanged. The owning Author listens and marks itself for saving on each of
 * them except IsRenamed, while Parser and the two times raise nothing. Tags, Comment and Warnings
 * are never null, because their setters swap null for an empty value.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Logic
{
    [Serializable]
    public class AuthorProperties : BindableObject
    {
        /// <summary>
        /// The group of the authors that carry no tag.
        /// </summary>
        public const string NoTagsName = "{6C9B5C3E-A21C-4B6C-B985-062A236A7EDA}";

        private bool? _cached;
        private string _comment = "";
        private bool _isIgnored;
        private bool _isRenamed;
        private string[] _tags = new string[0];
        private List<AuthorWarning> _warnings = new List<AuthorWarning>();

        public AuthorProperties()
        {
            // A loaded copy gets its stored time when the serializer sets the property after
            // construction.
            CreatedDateTime = DateTime.Now;
        }

        /// <summary>
        /// A parser plug-in name, or a comma list of candidates that makes the next check detect it
        /// again.
        /// </summary>
        public string Parser { get; set; }

        public DateTime CreatedDateTime { get; set; }

        public DateTime LastAttemptUpdateDateTime { get; set; }

        public bool? Cached
        {
            get { return _cached; }
            set
            {
                _cached = value;
                RaisePropertyChanged("Cached");
            }
        }

        public string Comment
        {
            get { return _comment; }
            set
            {
                // Null is stored as "", so readers never meet a null comment.
                _comment = value ?? "";
                RaisePropertyChanged("Comment");
            }
        }

        public bool IsIgnored
        {
            get { return _isIgnored; }
            set
            {
                _isIgnored = value;
                RaisePropertyChanged("IsIgnored");
            }
        }

        /// <summary>
        /// Not stored, and the Author ignores its change when deciding whether to save.
        /// </summary>
        [XmlIgnore]
        public bool IsRenamed
        {
            get { return _isRenamed; }
            set
            {
                _isRenamed = value;
                RaisePropertyChanged("IsRenamed");
            }
        }

        public string[] Tags
        {
            get { return _tags; }
            set
            {
                // ContainsTag and ReverseTag rely on Tags never being null.
                _tags = value ?? new string[0];
                RaisePropertyChanged("Tags");
            }
        }

        public List<AuthorWarning> Warnings
        {
            get { return _warnings; }
            set
            {
                _warnings = value ?? new List<AuthorWarning>();
                RaisePropertyChanged("Warnings");
            }
        }

        public void AddWarning(AuthorWarning warning)
        {
            // A new list is built so that the setter runs and raises PropertyChanged; adding to
            // the current list would change nothing observable.
            Warnings = new List<AuthorWarning>(Warnings) {warning};
        }

        public void ClearWarning()
        {
            Warnings = new List<AuthorWarning>();
        }

        public bool ExistsWarningType(AuthorWarningType type)
        {
            // Needs no null check, since Warnings is never null.
            return Warnings.Exists(w => w.Type == type);
        }

        /// <summary>
        /// The no-tags group holds every author without a tag.
        /// </summary>
        public bool ContainsTag(string tag)
        {
            // With Tags empty, ContainsTag(NoTagsName) is true; with Tags {"a"} it is false and
            // ContainsTag("a") is true.
            return tag == NoTagsName ? Tags.Length == 0 : Array.IndexOf(Tags, tag) >= 0;
        }

        /// <summary>
        /// Adds the tag when the author lacks it, else removes it.
        /// </summary>
        public void ReverseTag(string tag)
        {
            // With Tags {"a","b"}, ReverseTag("a") leaves {"b"} and ReverseTag("c") gives
            // {"a","b","c"}.
            var tags = new List<string>(Tags);
            if (!tags.Remove(tag))
            {
                tags.Add(tag);
            }
            // The array is assigned through the setter, so PropertyChanged fires and the Author
            // marks itself for saving.
            Tags = tags.ToArray();
        }
    }
}
