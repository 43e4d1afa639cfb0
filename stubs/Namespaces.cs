// Stand-in for the host platform: namespaces the plug-ins import and call nothing from.
// An empty namespace is not visible across assemblies, so the report project compiles this file too.
namespace Kingdee.BOS.Core.Caching { }
namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args { }
namespace Kingdee.BOS.Core.Metadata.EntityElement { }
namespace Kingdee.BOS.Core.Permission.Model { }
namespace Kingdee.BOS.Core.Report.PlugIn.Args { }
namespace Kingdee.BOS.Core.Resource { }
namespace Kingdee.BOS.Core.Utils { }
namespace Kingdee.BOS.DataEntity { }
namespace Kingdee.BOS.JSONConvertUtil { }
namespace Kingdee.BOS.Log { }
