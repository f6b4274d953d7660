namespace Jaltalia.Windows.Forms.Commands
{
   public class CommandProvider : System.ComponentModel.Component
   {
      public CommandProvider(System.ComponentModel.IContainer c) {}
   }
   public class CommandProviderProxy : System.ComponentModel.Component
   {
   }
}
