/*
 * Base class that lets bound views hear of property changes through RaisePropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Logic
{
    [Serializable]
    public class BindableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Subscribers are not serialized with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // The local copy keeps the delegate from turning null between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
