/*
 * Carries the request kind and its untyped payload to GetView.
 */
namespace Brimerel.MIP.UI.NewSessionModule
{
   public class NewSessionParameters
   {
      
      public NewSessionType NewType { get; set; }
      public object Parameter { get; set; }

   }
}
