// Namespaces that the game's `using` lines name (BarScene: GB.UI, ConversationWindow: GB.Common.Event,
// ScenarioCheck: GB.Conversation, StaffCreditScene: GB.Localize, ScenarioEventHandler/LoadMenu: GameDataBase)
// but from which nothing is used: one empty holder each, so that the `using` compiles.

namespace GB.UI
{
    internal static class GBUINamespace { }
}

namespace GB.Common.Event
{
    internal static class GBCommonEventNamespace { }
}

namespace GB.Conversation
{
    internal static class GBConversationNamespace { }
}

namespace GB.Localize
{
    internal static class GBLocalizeNamespace { }
}

namespace GameDataBase
{
    internal static class GameDataBaseNamespace { }
}
