// Stand-in for the Windows-only MessageBoxManager hook, which relabels the buttons of message
// boxes. Mono's MessageBox cannot be hooked, so this only gathers the captions from Resource.
namespace System.Windows.Forms
{
	static class MessageBoxManager
	{
		internal static string OK, Cancel, Abort, Retry, Ignore, Yes, No;

		internal static void Localize()
		{
			OK = global::TorreNex.Resource.OK;
			Cancel = global::TorreNex.Resource.Cancel;
			Abort = global::TorreNex.Resource.Abort;
			Retry = global::TorreNex.Resource.Retry;
			Ignore = global::TorreNex.Resource.Ignore;
			Yes = global::TorreNex.Resource.Yes;
			No = global::TorreNex.Resource.No;
		}
	}
}
