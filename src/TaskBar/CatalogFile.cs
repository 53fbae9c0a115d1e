/*
 * Holds a base path, a relative path and an untyped history list.
 */
using System.Collections;

namespace TaskBAR
{
	internal class CatalogFile
	{
		public string basePath = "";
		public string relPath = "";
		public ArrayList historyList = new ArrayList();
	}
}
