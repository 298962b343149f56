// Stand-in for namespaces the game imports but takes nothing from (FullSerializer, FSMC.Runtime, TeamSimulator, AssemblyCSharp, Assets.Scripts.FSM, Playground.UI).
namespace FullSerializer { static class Placeholder { } }
namespace FSMC.Runtime { static class Placeholder { } }
namespace TeamSimulator { static class Placeholder { } }
namespace AssemblyCSharp { static class Placeholder { } }
namespace Assets.Scripts.FSM { static class Placeholder { } }
namespace Playground.UI { static class Placeholder { } }
