// Stand-in for the Flickr and Photobucket web services and the licence server, for running and testing on this machine.
using System;
using System.Threading;

namespace StandInServer
{
	static class Program
	{
		/// <summary>
		/// --port N --photos DIR --flickr-key K --photobucket-key K --photobucket-secret S; runs until killed.
		/// </summary>
		static void Main(string[] args)
		{
			int port = 8780;
			string photos = "stubs/photos", flickrKey = "YOUR_FLICKR_API_KEY", pbKey = "YOUR_PHOTOBUCKET_API_KEY", pbSecret = "YOUR_PHOTOBUCKET_SECRET_KEY";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--photos": photos = args[i + 1]; break;
					case "--flickr-key": flickrKey = args[i + 1]; break;
					case "--photobucket-key": pbKey = args[i + 1]; break;
					case "--photobucket-secret": pbSecret = args[i + 1]; break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return;
				}
			}
			new Server(photos, port, flickrKey, pbKey, pbSecret).Start();
			Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
