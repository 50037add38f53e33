namespace Brivivio.foundation
{
	/// This is used mainly when downloading the user's possible values when doing login.
	public class TbaxUserTemplate
	{
		//Los nombres deben coincidir con los correspondientes en la tabla de Users
		public string uid;
		public string email;
		public string nombre;
		public string apPaterno;
		public string apMaterno;
	}
}
