namespace Zalnonex.Platform.DataTracking { }
