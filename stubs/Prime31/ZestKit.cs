// Stand-in for the Prime31 ZestKit tween library (see README): src imports the namespace (ItemSource.cs) but calls nothing in it.
namespace Prime31.ZestKit
{
    public static class ZestKit { }
}
