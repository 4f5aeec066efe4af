// Namespaces that the pages import and nothing in them fills.
namespace BusinessLogicLayer { }
namespace DataAccessLayer { }
namespace EntityLayer.CommonELS { }
namespace ClsDropDownlistNameSpace { }
