using System;
using System.Collections;
namespace LormeVexServer.Community.ConnectionLink {
	/// <summary>
	/// Represents a listing of vertices.
	/// </summary>
	[Serializable]
	internal class ConnectionLinkVertexCollection : CollectionBase, IEnumerable {
		/// <summary>
		/// Creates a new, empty vertex collection.
		/// </summary>
		internal ConnectionLinkVertexCollection() {
		}
		/// <summary>
		/// Copies the contents of one list to another list.
		/// </summary>
		/// <param name="dst">List to receive the copy operation.</param>
		/// <param name="src">List to be copied.</param>
		internal static void CopyList(ConnectionLinkVertexCollection dst, ConnectionLinkVertexCollection src) {
			// dst and src must be different lists; if they are the same, it is cleared before it
			// is read.
			dst.Clear();

			for (int i = 0; i < src.Count; i++) {
				dst.Add(src[i]);
			}
		}
		/// <summary>
		/// Adds a new vertex into the collection.
		/// </summary>
		/// <param name="c">Vertex instance to be added.</param>
		internal void Add(ConnectionLinkVertex c) {
			List.Add(c);
		}
		/// <summary>
		/// Removes a particular vertex from the collection.
		/// </summary>
		/// <param name="c">Vertex instance to be removed.</param>
		internal void Remove(ConnectionLinkVertex c) {
			// Only the first matching vertex is removed; CollectionBase throws ArgumentException
			// when the vertex is absent.
			List.Remove(c);
		}
		/// <summary>
		/// Indexer access for the vertices collection.
		/// </summary>
		internal ConnectionLinkVertex this[int index] {
			get { return (ConnectionLinkVertex)List[index]; }
			set { List[index] = value; }
		}
		/// <summary>
		/// Returns a strongly typed enumerator for this collection.
		/// </summary>
		internal new ConnectionLinkVertexEnumerator GetEnumerator() {
			// Hides the base enumerator, so foreach on this type gets the typed enumerator.
			return new ConnectionLinkVertexEnumerator(this);
		}
		/// <summary>
		/// Sorts the vertices using the given comparer.
		/// </summary>
		internal void Sort(IComparer comparer) {
			ArrayList t = ArrayList.Adapter(List);
			// ArrayList.Adapter wraps the inner list instead of copying it, so the sort reorders
			// this collection in place.
			t.Sort(0, t.Count, comparer);
		}
		/// <summary>
		/// Returns an enumerator for this collection.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
