/*
 * Round-trips Chunks through Json.NET; the ChunksJsonConverter attribute on Chunks makes the JSON
 * a plain array, and the JSON literal null reads back as a null Chunks.
 */
namespace Jalsalix.DocumentShim.DocumentChunk
{
	using Newtonsoft.Json;

	public static class ChunkExtensions
	{
		public static string ToJson(this Chunks chunks)
		{
			return JsonConvert.SerializeObject(chunks);
		}

		public static Chunks ToChunks(this string jsonChunks)
		{
			return JsonConvert.DeserializeObject<Chunks>(jsonChunks);
		}
	}
}
