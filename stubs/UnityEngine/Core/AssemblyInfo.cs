// Stand-in for Unity (see README): the other stand-ins (Game: the player, stubs/Host) and the tests may reach the engine's internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEngine.UI")]
[assembly: InternalsVisibleTo("Unity.TextMeshPro")]
[assembly: InternalsVisibleTo("DOTween")]
[assembly: InternalsVisibleTo("Tests")]
[assembly: InternalsVisibleTo("Game")]
