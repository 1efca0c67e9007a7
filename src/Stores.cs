// GameMaster imports the store code's namespace; none of its types are used here.
namespace Stores { }
