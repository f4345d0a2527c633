namespace Zalnonex.Platform.ControlMediaProperties.LogicalExpression { }
