/*
 * Holds four plain string properties. ToString and TestMethod return fixed text whatever those
 * properties hold.
 */
namespace ConConnect.Services
{
	public class ClassForCheckingTests
	{
		public string Name { get; set; }
		public string SurName { get; set; }
		public string AnotherSurName { get; set; }
		public string AndAnotherSurName { get; set; }

		public override string ToString()
		{
			return "Hello world";
		}

		public string TestMethod()
		{
			return "Just a test method";
		}
	}
}
