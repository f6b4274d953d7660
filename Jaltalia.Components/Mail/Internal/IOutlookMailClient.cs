/*
 * Sends an OutlookMailer message either by blocking or as a task that yields a SendMailResult.
 */
using Jaltalia.ComponentModel;
using System.Threading.Tasks;

namespace Jaltalia.Mail.Internal;

public interface IOutlookMailClient
{
	void Send( OutlookMailer mail );
	Task<SendMailResult> SendAsync( OutlookMailer mail );
}
