// Stand-in for the LineWorks vector library (not its code): the namespace LineWorks.Extensions, which the
// program imports; none of its members is used.
namespace LineWorks.Extensions { }
