/*
 * Wraps a data object. It tests whether the object holds image, sound, video, text or a given
 * type, reads those out, or turns it into a symbol reference.
 */
namespace PelteMex.LWData;

using System;

public interface IDataObjectHelper
{
    SymbolReference ToSymbolRef(ProjectSys.MpsMediaCacheManager mngr);
    bool HasImage();
    bool HasSound();
    bool HasVideo();
    bool HasText();
    bool HasType(Type objType);
    string GetSound();
    string GetVideo();
    string GetTextContent();
    object GetData(Type objType);
    T GetData<T>();
}
