/*
 * Registered as the Default checker factory, it returns a new CollationManager on each newChecker
 * call.
 */
using jp.co.belnoria.ios.check;
using jp.co.belnoria.ws;

namespace jp.co.belnoria.impl.ios.checker
{
    [Module(Name = @"Default")]
    public class CollationManagerFactory: CheckerManagerFactory
    {
        public override ICheckerManager newChecker()
        {
            return new CollationManager();
        }
    }
}
