namespace Zalnonex.Platform.DataTypes { }
