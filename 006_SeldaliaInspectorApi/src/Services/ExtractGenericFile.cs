/*
 * Reads a file described by GenericFileMeta through ReadGenericFile and passes its bytes and name
 * to WriteExtractedFile, returning the string that Write returns. The MIME type that was read is
 * not passed on.
 */
using System;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ExtractGenericFile
{
    private ReadGenericFile readGenericFile;
    private WriteExtractedFile writeExtractedFile;

    public ExtractGenericFile(ReadGenericFile readGenericFile, WriteExtractedFile writeExtractedFile)
    {
        this.readGenericFile = readGenericFile;
        this.writeExtractedFile = writeExtractedFile;
    }

    public async Task<string> Extract(GenericFileMeta fileMeta)
    {
        var file = await readGenericFile.Read(fileMeta);
        return await writeExtractedFile.Write(file.Content, file.FileName);
    }
}
