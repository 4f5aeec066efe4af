// Stand-ins for the DevExpress grid and Crystal Reports namespaces that pages import and use nothing
// from. A namespace reaches another assembly only through a type, hence one empty type each.
namespace DevExpress.Web.ASPxGridView { internal class NamespaceMarker { } }
namespace CrystalDecisions.Shared { internal class NamespaceMarker { } }
