using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace RelayPlayer.Models
{
    public class ChannelList : INotifyPropertyChanged
    {
        /// <summary>
        /// Format "N" gives 32 hex digits without hyphens. A new id is made per instance and
        /// replaced when a stored value is deserialized.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        private string _name = "Untitled list";
        public string Name
        {
            get => _name;
            set { _name = value; OnChanged(); }
        }
        /// <summary>
        /// Only Name raises PropertyChanged, so assigning Channels or the other properties does not
        /// refresh bindings.
        /// </summary>
        public ObservableCollection<Channel> Channels { get; set; } = new();

        // Tags that control which viewers are shown this list.
        public List<string> AccessTags { get; set; } = new();

        // Set for lists viewers shouldn't be able to rename or delete.
        public bool IsReadOnly { get; set; }

        // True for the pinned "💖 Favourites" list.
        public bool IsFavourites { get; set; }

        // When non-null, this list mirrors a remote URL (M3U / M3U8 / TXT).
        public string SourceUrl { get; set; }

        // True for lists that came from LAN discovery. Excluded from persistence
        // to avoid stale discovery lists.
        [JsonIgnore] public bool IsDiscovered { get; set; }

        // True for lists that arrived via sync from the admin and are only shown
        // in the list view. Not persisted.
        [JsonIgnore] public bool ListViewOnly { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged([CallerMemberName] string propName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));

        /// <summary>
        /// Controls that show the list object directly display its name.
        /// </summary>
        public override string ToString() => Name;
    }
}
