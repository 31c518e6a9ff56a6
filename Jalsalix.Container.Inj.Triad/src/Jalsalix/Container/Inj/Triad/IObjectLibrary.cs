/*
 * Contract for the runtime object library. It looks up named objects, optionally per product and
 * per Word window. It passes data into per-product app domains, reports whether a product is
 * loaded, and unloads one domain or all of them. It drops objects either by window or by name and
 * product.
 */
using Jalsalix.Container.Inj.Triad.XDomain;
using Microsoft.Office.Interop.Word;


namespace Jalsalix.Container.Inj.Triad
{
	public interface IObjectLibrary
	{
		object GetObject(string name, string productid, Window wnd = null);
		object GetObject(string name);
		void SetAppDomainsData(string productId, string name, object data);
		bool CheckProductLoaded(string productId);
	    void UnloadDomain(string productId);
	    void UnloadDomains();
        void RemoveWindowObjects(Window wnd);
        void DisposeObject(string name, string productId);
	}
}
