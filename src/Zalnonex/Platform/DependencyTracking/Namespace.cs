namespace Zalnonex.Platform.DependencyTracking { }
