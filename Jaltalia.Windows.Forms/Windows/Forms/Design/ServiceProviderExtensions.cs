/*
 * Gets designer services: the reference service lookup is asserted to exist, while the type
 * discovery lookup returns whatever the provider gives, including null.
 */
namespace Jaltalia.Windows.Forms.Design
{
   using System;
   using System.ComponentModel;
   using System.ComponentModel.Design;

   internal static class ServiceProviderExtensions
   {
      internal static IReferenceService GetReferenceService(this ITypeDescriptorContext context)
      {
         // The assertion message names the lookup, as
         // "context.GetService(typeof(IReferenceService))".
         return (IReferenceService)JaltaliaAssert.IsNotNull(context.GetService(typeof(IReferenceService)), $"{nameof(context)}.{nameof(context.GetService)}(typeof({nameof(IReferenceService)}))");
      }

      internal static ITypeDiscoveryService TryGetTypeDiscoveryService(this IServiceProvider provider)
      {
         return (ITypeDiscoveryService)provider.GetService(typeof(ITypeDiscoveryService));
      }
   }
}
