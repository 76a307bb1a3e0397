using System;

namespace Logic
{
    /// <summary>
    /// What changed in a text since it was last read.
    /// </summary>
    [Flags]
    public enum IsNewFlags
    {
        None = 0,
        NewText = 1,
        Description = 2,
        SectionName = 4,
        Name = 8,
        Size = 16,
        Genres = 32,
        CommentCount = 64
    }

    [Serializable]
    public class AuthorTextProperties
    {
        /// <summary>
        /// Null leaves the choice to the author and then to the settings.
        /// </summary>
        public bool? Cached { get; set; }
    }

    [Serializable]
    public class AuthorText : BindableObject
    {
        private bool _isNew;
        private IsNewFlags _isNewFlags;

        public AuthorText()
        {
            Name = "";
            Description = "";
            Genres = "";
            SectionName = "";
            RelativeURL = "";
            Properties = new AuthorTextProperties();
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Genres { get; set; }

        public string SectionName { get; set; }

        /// <summary>
        /// In kilobytes.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// The size before the last change, shown beside the size while the text is new.
        /// </summary>
        public int? PrevSize { get; set; }

        public int CommentCount { get; set; }

        public string RelativeURL { get; set; }

        public DateTime UpdateDateTime { get; set; }

        public AuthorTextProperties Properties { get; set; }

        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                if (value != _isNew)
                {
                    _isNew = value;
                    if (!value)
                    {
                        IsNewFlags = IsNewFlags.None;
                    }
                    RaisePropertyChanged("IsNew");
                }
            }
        }

        public IsNewFlags IsNewFlags
        {
            get { return _isNewFlags; }
            set
            {
                if (value != _isNewFlags)
                {
                    _isNewFlags = value;
                    RaisePropertyChanged("IsNewFlags");
                }
            }
        }

        /// <summary>
        /// Takes the page's values of a fresh copy of this text and tells what changed; a changed
        /// comment count is reported only when commentControl is set.
        /// </summary>
        internal IsNewFlags Unite(AuthorText updated, bool commentControl)
        {
            IsNewFlags flags = IsNewFlags.None;
            if (Name != updated.Name) flags |= IsNewFlags.Name;
            if (Size != updated.Size) flags |= IsNewFlags.Size;
            if (Description != updated.Description) flags |= IsNewFlags.Description;
            if (Genres != updated.Genres) flags |= IsNewFlags.Genres;
            if (SectionName != updated.SectionName) flags |= IsNewFlags.SectionName;
            if (commentControl && CommentCount != updated.CommentCount) flags |= IsNewFlags.CommentCount;
            if ((flags & IsNewFlags.Size) != 0) PrevSize = Size;
            Name = updated.Name;
            Size = updated.Size;
            Description = updated.Description;
            Genres = updated.Genres;
            SectionName = updated.SectionName;
            CommentCount = updated.CommentCount;
            return flags;
        }
    }
}
