// Stand-in for DOTween's DG.Tweening.Core getter and setter delegates (see README).
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}
