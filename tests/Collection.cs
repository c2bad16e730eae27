/*
 * Groups the test classes in one "App" collection and turns off parallel test runs.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorreNex.Tests
{
	[CollectionDefinition("App")]
	public class AppCollection { }
}
