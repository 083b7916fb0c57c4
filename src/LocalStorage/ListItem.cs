namespace LocalStorage
{
	public class ListItem
	{
		public long Id;
		public byte[] Data;
	}
}
