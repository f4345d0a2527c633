namespace Zalnonex.Platform.Controls {
    /// <summary>
    /// A command for the media with the given @mediaID (e.g. show one of its tabs), passed down to the media drivers.
    /// </summary>
    public class MediaControl {
        public enum Command {
            GotoTab
        }

        private readonly Command _command;
        private readonly int _mediaId;
        private readonly int _mediaCommandFrame;

        public MediaControl(Command command, int mediaId, int mediaCommandFrame) {
            _command = command;
            _mediaId = mediaId;
            _mediaCommandFrame = mediaCommandFrame;
        }

        public Command command => _command;

        public int mediaId => _mediaId;

        public int mediaCommandFrame => _mediaCommandFrame;
    }
}
