namespace Zalnonex.Data { }
