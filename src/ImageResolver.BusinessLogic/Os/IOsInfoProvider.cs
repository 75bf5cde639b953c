/*
 * Returns an OSPlatform value from System.Runtime.InteropServices.
 */
using System.Runtime.InteropServices;

namespace ImageResolver.BusinessLogic.Os
{
   public interface IOsInfoProvider
   {
      OSPlatform GetOsName();
   }
}
