/*
 * Callback for a retrieval: a success flag and the stream obtained.
 */
using System.IO;

namespace Jalsalix.Container.Inj.Triad
{
    public delegate void Retrieved(bool success, Stream stream);
}
