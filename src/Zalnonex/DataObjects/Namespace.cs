namespace Zalnonex.DataObjects { }
