/*
 * Keeps annotation files by type: lists them as FileInfo, saves a stream and returns a Guid or
 * null, and clears them by an optional type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface IAnnotationsProvider
    {
        IEnumerable<FileInfo> GetAll(AnnotationType type);
        Task<Guid?> Save(AnnotationType type, Stream stream, CancellationToken ct = default);
        void ClearAll(AnnotationType? type = null);
    }
}
