/*
 * Values equal the Win32 GetAncestor flags GA_PARENT, GA_ROOT and GA_ROOTOWNER.
 */
namespace ZalvaTix
{
    public enum GetAncestorFlag
    {
        GetParent = 1,
        GetRoot = 2,
        GetRootOwner = 3
    }
}
