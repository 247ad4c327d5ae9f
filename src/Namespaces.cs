// Namespaces that the game's files only name in a using; no type of theirs is used.
namespace LanroNix { }
namespace LanroNix.Localization { }
namespace LanroNix.Games.Shared.MobileMetadataVO { }
namespace Metrics { }
namespace SharedCommon { }
