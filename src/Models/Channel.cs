using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace RelayPlayer.Models
{
    public class Channel : INotifyPropertyChanged
    {
        private string  _name = "New Channel";
        private int _number;
        private StreamKind _kind;
        private string  _address = "";
        private string  _port = "";
        private string  _customUrl = "";
        private string  _iconPath;
        private bool _isAudioOnly;

        public int Number
        {
            get => _number;
            set { _number = value; OnChanged(); }
        }

        public string Name
        {
            get => _name;
            set { _name = value; OnChanged(); }
        }

        public StreamKind Kind
        {
            get => _kind;
            // Url is computed from Kind, Address, Port and CustomUrl, so each of those setters
            // also raises a change for Url. Without it, bindings to Url would keep the old
            // address.
            set { _kind = value; OnChanged(); OnChanged(nameof(Url)); }
        }

        public string Address
        {
            get => _address;
            set { _address = value; OnChanged(); OnChanged(nameof(Url)); }
        }

        public string Port
        {
            get => _port;
            set { _port = value; OnChanged(); OnChanged(nameof(Url)); }
        }

        public string CustomUrl
        {
            get => _customUrl;
            set { _customUrl = value; OnChanged(); OnChanged(nameof(Url)); }
        }

        public string IconPath
        {
            get => _iconPath;
            set { _iconPath = value; OnChanged(); }
        }

        /// <summary>
        /// The VLC-compatible URL. For multicast: "udp://@224.0.0.1:1234".
        /// For unicast (listen on local port): "udp://@:1234" — empty host means bind to local port.
        /// Stored details are plain host/port; users shouldn't need to know VLC's @-syntax.
        /// </summary>
        public string Url
        {
            get
            {
                var host = CleanHost(Address);
                // Port is only trimmed, not checked as a number. An empty port still yields a URL
                // ending in ":".
                var port = Port.Trim();
                return Kind switch
                {
                    // Tolerant parsing: users often paste "udp://@239.0.0.1:1234" (their VLC URL).
                    StreamKind.UdpMulticast => $"udp://@{host}:{port}",
                    // "udp://@:PORT" → bind to local port only. Address isn't used at all here.
                    StreamKind.UdpUnicast   => $"udp://@:{port}",
                    // Same cleanup as UDP: users paste full URLs more often than bare hosts.
                    StreamKind.Rtp          => $"rtp://@{host}:{port}",
                    _                       => CustomUrl.Trim(),
                };
            }
        }

        /// <summary>
        /// Strip URL garbage out of what should be a bare host/IP:
        ///   "udp://@239.0.0.1:1234"     → "239.0.0.1"
        ///   "@239.0.0.1:1234"           → "239.0.0.1"
        ///   "239.0.0.1:1234"            → "239.0.0.1"
        ///   "fd00::1"                   → "fd00::1"        (more than one colon is left as is)
        /// </summary>
        internal static string CleanHost(string raw)
        {
            // A null address is treated as empty and gives an empty host.
            var h = (raw ?? "").Trim();
            if (h.Length == 0) return h;

            // Strip scheme prefix if present (e.g. "udp://", "rtp://")
            var schemeIdx = h.IndexOf("://", System.StringComparison.Ordinal);
            if (schemeIdx >= 0) h = h[(schemeIdx + 3)..];
            // Strip VLC's bind-any marker
            if (h.StartsWith("@", System.StringComparison.Ordinal)) h = h[1..];
            // Drop VLC options / path (anything after first "/")
            var slash = h.IndexOf('/');
            if (slash >= 0) h = h[..slash];

            // IPv4 or bare hostname with ":port": exactly one colon → strip the port.
            if (h.Count(c => c == ':') == 1)
            {
                var parts = h.Split(':');
                if (parts[1].Length > 0 && parts[1].All(char.IsDigit))
                    h = parts[0];
            }
            return h.Trim();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged([CallerMemberName] string propName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));

        public bool IsAudioOnly
        {
            get => _isAudioOnly;
            set { _isAudioOnly = value; OnChanged(); }
        }

        /// <summary>
        /// The copy starts with no PropertyChanged subscribers, since the event is not carried
        /// over.
        /// </summary>
        public Channel Clone() => new()
        {
            Number = Number,
            Name = Name,
            Kind = Kind,
            Address = Address,
            Port = Port,
            CustomUrl = CustomUrl,
            IconPath = IconPath,
            IsAudioOnly = IsAudioOnly,
        };
    }

    /// <summary>
    /// The edit window's kind combo lists these in this order, so the default is UDP multicast.
    /// Stored in JSON by name, e.g. "Kind": "Rtp".
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum StreamKind
    {
        UdpMulticast,
        UdpUnicast,
        Rtp,
        Hls,
        CustomUrl,
    }
}
