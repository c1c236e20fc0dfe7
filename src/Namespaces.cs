/*
 * Namespaces that using lines name but from which no type is taken.
 */
namespace GameCommon { }
namespace ProtocolBuf { }
namespace NLCommand { }
namespace Model.Net { }
namespace Model.DBM { }
namespace Util.ObserverPattern { }
namespace Util.MessagePattern { }
namespace Util.MessagePattern.Parameter { }
namespace Util.MessagePattern.Broadcast { }
