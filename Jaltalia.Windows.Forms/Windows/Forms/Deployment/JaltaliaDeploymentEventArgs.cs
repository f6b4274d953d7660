namespace Jaltalia.Windows.Forms.Deployment
{
   using System;

   /// <summary>
   /// Progress of a file download: the bytes of the current file received so far.
   /// </summary>
   internal sealed class JaltaliaDeploymentEventArgs : EventArgs
   {
      internal JaltaliaDeploymentEventArgs(long bytesAlreadyReceived)
      {
         BytesAlreadyReceived = bytesAlreadyReceived;
      }

      internal long BytesAlreadyReceived { get; }
   }
}
