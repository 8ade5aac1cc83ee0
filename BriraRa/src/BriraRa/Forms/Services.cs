/*
 * Resolves the registered message service, or builds a new default one on each access when none is
 * registered.
 */
namespace BriraRa.Forms
{
   public class Services
   {
      public static One.Core.Services.IMessageService Messages =>
         Xamarin.Forms.DependencyService.Get<One.Core.Services.IMessageService>()
         ?? new One.Core.Services.DefaultMessageService();
   }
}
