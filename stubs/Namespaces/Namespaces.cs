// Stand-in for the plug-in namespaces that the game names only in a using directive (audio, mobile services, localisation, pixelation, promises).
namespace DarkTonic.MasterAudio { }
namespace EasyMobile { }
namespace I2.Loc { }
namespace Pixelation { }
namespace RSG { }
