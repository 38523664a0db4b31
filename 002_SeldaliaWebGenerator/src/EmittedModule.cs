/*
 * Holds an emitted module's file name paired with its generated text.
 */
using Seldalia.Utilities;

namespace Seldalia.WebGenerator;

public class EmittedModule
{
    public string Filename { get; set; }
    public string Text { get; set; }
}
