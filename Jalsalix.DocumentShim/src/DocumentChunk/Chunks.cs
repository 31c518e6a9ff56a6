/*
 * A list of Chunk that ChunksJsonConverter writes as a bare JSON array; two lists are equal when
 * their counts match and each same-index pair passes Chunk.Equals.
 */
namespace Jalsalix.DocumentShim.DocumentChunk
{
	using System.Collections.Generic;
	using Newtonsoft.Json;

	[JsonObject]
	[JsonConverter(typeof(ChunksJsonConverter))]
	public class Chunks : List<Chunk>
	{
		public override bool Equals(object obj)
		{
			if (!(obj is Chunks))
				return false;

			var compareTo = (Chunks)obj;
			if (compareTo.Count != Count)
				return false;

			for (int i = 0; i < Count; i++)
			{
				if (!this[i].Equals(compareTo[i]))
					return false;
			}

			return true;
		}


		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
