// Stand-in for the MediaManager audio player (the device's, not served here): it plays no sound. Play raises
// Loading then Playing and prints the queue and the speed; Stop raises Stopped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Library;
using MediaManager.Playback;
using MediaManager.Player;

namespace MediaManager
{
    public class MediaManagerImplementation
    {
        float speed = 1;
        MediaPlayerState state = MediaPlayerState.Stopped;

        public event EventHandler<StateChangedEventArgs> StateChanged;

        /// <summary>
        /// This is only stored: this stub never fails to play, so the setting has no effect, unlike
        /// MediaManager, which retries a failed playback when it is set.
        /// </summary>
        public bool RetryPlayOnFailed { get; set; } = true;

        public float Speed
        {
            get => speed;
            set
            {
                speed = value;
                Console.WriteLine($"[player] speed {value}");
            }
        }

        public bool IsPlaying() => state == MediaPlayerState.Playing;

        public Task<IMediaItem> Play(IEnumerable<IMediaItem> items)
        {
            // Both states are raised synchronously before Play returns, where the real player
            // reaches Playing only once playback has actually started.
            SetState(MediaPlayerState.Loading);
            foreach (var item in items)
                Console.WriteLine($"[player] {item.MediaUri} | {item.Title} | {item.Author}");
            SetState(MediaPlayerState.Playing);
            return Task.FromResult(items.FirstOrDefault());
        }

        public Task Stop()
        {
            SetState(MediaPlayerState.Stopped);
            return Task.CompletedTask;
        }

        void SetState(MediaPlayerState newState)
        {
            state = newState;
            Console.WriteLine("[player] " + newState);
            StateChanged?.Invoke(this, new StateChangedEventArgs(newState));
        }
    }

    public static class CrossMediaManager
    {
        public static MediaManagerImplementation Current { get; } = new MediaManagerImplementation();
    }
}

namespace MediaManager.Library
{
    public interface IMediaItem
    {
        string MediaUri { get; }
        string Title { get; }
        string Author { get; }
    }

    public class MediaItem : IMediaItem
    {
        public MediaItem(string uri) { MediaUri = uri; }
        public string MediaUri { get; }
        public string Title { get; set; }
        public string Album { get; set; }
        public string Author { get; set; }
    }
}

namespace MediaManager.Player
{
    public enum MediaPlayerState { Stopped, Loading, Buffering, Playing, Paused, Failed }
}

namespace MediaManager.Playback
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(MediaManager.Player.MediaPlayerState state) { State = state; }
        public MediaManager.Player.MediaPlayerState State { get; }
    }
}
