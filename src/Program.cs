using System;
using System.Threading;
using GALRENO.Connectors.SubmitAPlanConnector.CommandInvokers;

namespace GALRENO.Connectors.SubmitAPlanConnector
{
	/// <summary>
	/// Starts the connector on its own thread and stops it when Enter is pressed or input ends.
	/// </summary>
	public class Program
	{
		public static void Main()
		{
			RunOnceInvoker invoker = new RunOnceInvoker();
			Thread thread = InvokerThreadController.StartInvokerThread(invoker);
			Console.ReadLine();
			InvokerThreadController.StopInvokerThread(thread, invoker);
		}
	}
}
