/*
 * Refers to a symbol image by a string identifier plus an optional sense number, and produces
 * sized bitmaps of it on demand. Native images come from an array passed in, from the
 * MpsMediaCacheManager, or from LWDataManager.LanguageManager, and are loaded lazily the first
 * time a query needs them. Per-image width, height and frame counts sit in a parallel ImageInfo
 * array, which can also come from XML, so sizes are known without loading pixels. InitBitmap and
 * NextBitmap go through SetBitmap and GetBitmap, which reuse the current bitmap, consult the
 * global image cache or resize a native frame. The result is kept in a reference-counted proxy
 * that this instance owns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using Brevity;
using PelteMex.Atom.Render;
using PelteMex.Core;
using ProjectSys;
using PelteMex.AtlasCore.NetStandard.Atom.Render;

namespace PelteMex.LWData
{
    public class SymbolReference : IDisposable
    {
        public const string XmlNode_Root = "symRef";
        public const string XmlNode_ImageInfo = "imgInfo";

        public const string XmlAttr_Id = "id";
        public const string XmlAttr_SenseId = "senseId";
        public const string XmlAttr_NumImages = "numImages";
        public const string XmlAttr_Width = "w";
        public const string XmlAttr_Height = "h";
        public const string XmlAttr_NumFrames = "frames";

        private const int DEFAULT_WIDTH = 100;
        private const int DEFAULT_HEIGHT = 100;

        /// <summary>
        /// A null or empty identifier means a blank symbol, which HasBlankSymbol and
        /// HasValidOrBlankSymbol accept.
        /// </summary>
        private string _imageId;
        /// <summary>
        /// Null until images are supplied to a constructor or lazily loaded by LoadNativeImages.
        /// </summary>
        private IImage[] _nativeImages;
        /// <summary>
        /// One entry per native image when built by SetNativeInfo. Load can fill it from XML while
        /// _nativeImages is still null.
        /// </summary>
        private ImageInfo[] _nativeInfo;
        /// <summary>
        /// Set by SetNativeInfo from loaded images, or by Load from the XML attributes and imgInfo
        /// children.
        /// </summary>
        private int _numImages;
        private int _numFrames;
        private int _senseId;
        /// <summary>
        /// The bitmap last produced by SetBitmap. It is disposed when a different bitmap replaces
        /// it and on Dispose.
        /// </summary>
        private RefCountedImageProxy _curBitmap;
        private int _curWidth;
        private int _curHeight;
        /// <summary>
        /// Image and frame position shown by the current bitmap; NextBitmap steps forward from
        /// here.
        /// </summary>
        private int _curImgIdx;
        private int _curSubImgIdx;
        /// <summary>
        /// The flags and brush last passed to SetBitmap, which NextBitmap reuses. A disposable
        /// brush is disposed when a different one replaces it.
        /// </summary>
        private ImgSizeFlags _sizeFlags;
        private object _bkgBrush;
        private MpsMediaCacheManager _cacheMngr;

        public MpsMediaCacheManager CacheManager { get { return _cacheMngr; } }

        public int NumImages { get { return _numImages; } }
        public int NumFrames { get { return _numFrames; } }

        /// <summary>
        /// These getters load native images or info on first access, so they can reach the cache
        /// manager or the language manager.
        /// </summary>
        public IImage NativeImage { get { return GetNativeImage(_curImgIdx); } }
        public int NativeWidth { get { return GetNativeWidth(_curImgIdx); } }
        public int NativeHeight { get { return GetNativeHeight(_curImgIdx); } }

        public RefCountedImageProxy CurBitmap { get { return _curBitmap; } }
        public int CurWidth { get { return _curWidth; } }
        public int CurHeight { get { return _curHeight; } }
        public int CurImgIdx { get { return _curImgIdx; } }

        public string Identifier { get { return _imageId; } }
        public int SenseId { get { return _senseId; } }
        public string MarkupIdentifier { get { return this.Identifier; } }

        public bool HasValidId { get { return !String.IsNullOrEmpty(_imageId); } }
        /// <summary>
        /// A blank identifier counts as valid here; otherwise an image must already be loaded or be
        /// findable.
        /// </summary>
        public bool HasValidOrBlankSymbol { get { return String.IsNullOrEmpty(_imageId) || HasImageAvailable(); } }
        public bool HasValidSymbol { get { return HasImageAvailable(); } }
        public bool HasBlankSymbol { get { return String.IsNullOrEmpty(_imageId); } }

        #region Constructors
        public SymbolReference()
        {
        }

        public SymbolReference(string imageId, int senseId)
          : this(imageId, senseId, (MpsMediaCacheManager)null)
        {
        }

        public SymbolReference(string imageId, int senseId, MpsMediaCacheManager mngr)
        {
            Init(imageId, senseId, null, mngr);
        }

        /// <summary>
        /// Copies only the identifier and sense, not any loaded images or info. A null source gives
        /// a blank reference with sense 0.
        /// </summary>
        public SymbolReference(SymbolReference symbolRef, MpsMediaCacheManager mngr)
          : this((symbolRef != null ? symbolRef._imageId : null),
                 (symbolRef != null ? symbolRef._senseId : 0),
                 mngr)
        {
        }

        public SymbolReference(IImage image)
          : this((string)null, 0, image)
        {
        }

        public SymbolReference(string imageId, int senseId, IImage image)
        {
            Init(imageId, senseId, new IImage[] { image }, null);
        }

        public SymbolReference(Symbol symbol)
          : this(symbol, (Sense)null)
        {
        }

        /// <summary>
        /// Builds the identifier as "SYM:" followed by the symbol's identifier. A null symbol gives
        /// a blank reference, and a null sense gives sense 0.
        /// </summary>
        public SymbolReference(Symbol symbol, Sense sense)
          : this((symbol == null ? null : string.Format("SYM:{0}", symbol.Identifier)),
                 ((sense == null) ? 0 : sense.ID))
        {
        }

        /// <summary>
        /// Same as the constructor above, except that adjustIdentifier substitutes the language
        /// manager's adjusted identifier for the symbol's own.
        /// </summary>
        public SymbolReference(Symbol symbol, Sense sense, bool adjustIdentifier)
          : this((symbol == null ? null : string.Format("SYM:{0}", adjustIdentifier ? LWDataManager.LanguageManager.GetAdjustedIdentifier(symbol) : symbol.Identifier)),
                 ((sense == null) ? 0 : sense.ID))
        {
        }

        public SymbolReference(string imageId)
          : this(imageId, 0)
        {
        }

        public SymbolReference(string imageId, int senseId, IImage[] images)
        {
            Init(imageId, senseId, images, null);
        }

        public SymbolReference(XPathNavigator node, MpsMediaCacheManager mngr)
        {
            // Init clears state and sets the manager, then Load fills the identifier, sense,
            // counts and ImageInfo from XML. Images stay unloaded until first needed.
            Init(null, 0, null, mngr);
            Load(node);
        }
        #endregion // Constructors

        ~SymbolReference()
        {
            this.Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the current bitmap, every native image and a disposable background brush, and
        /// clears the info array, whether called by Dispose or by the finalizer. Images handed to a
        /// constructor are disposed here too.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (_curBitmap != null)
            {
                _curBitmap.Dispose();
                _curBitmap = null;
            }

            if (_nativeImages != null)
            {
                for (int i = 0; i < _nativeImages.Length; ++i)
                {
                    if (_nativeImages[i] != null)
                        _nativeImages[i].Dispose();
                    _nativeImages[i] = null;
                }
                _nativeImages = null;
            }
            _nativeInfo = null;

            IDisposable b = _bkgBrush as IDisposable;
            if (b != null)
                b.Dispose();
            _bkgBrush = null;
        }
        #endregion // IDisposable Members
        #region Public Methods

        public SymbolReference Clone()
        {
            SymbolReference symRef = new SymbolReference();
            // Copies the identifier, sense and cache manager plus a deep copy of the size info,
            // but not the images or the current bitmap. The clone loads its own images when first
            // asked.
            symRef.Init(this._imageId, this._senseId, null, this._cacheMngr);

            if (this._nativeInfo != null)
            {
                symRef._nativeInfo = new ImageInfo[this._nativeInfo.Length];
                for (int i = 0; i < this._nativeInfo.Length; ++i)
                    symRef._nativeInfo[i] = this._nativeInfo[i].Clone();
            }
            return symRef;
        }

        public void AddReference(MpsContext context, string refPath)
        {
            // Does nothing without a context and path, or when the context has no media manager.
            if (context == null || string.IsNullOrEmpty(refPath))
                return;
            
            // Embedding defaults to true, but bool.TryParse sets the value to false when parsing
            // fails, so any non-empty value that is not a boolean turns embedding off.
            bool embedSymbols = true;
            string embedVal = context.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols];
            if (!string.IsNullOrEmpty(embedVal))
                bool.TryParse(embedVal, out embedSymbols);

            MpsMediaCacheManager mngr = context.MediaManager;
            if (mngr == null)
                return;

            // With embedding on, the reference is always recorded. With it off, identifiers the
            // manager treats as symbol references are skipped.
            if (!mngr.IsSymbolReference(this.Identifier) || embedSymbols)
                mngr.AddReference(this.Identifier, refPath);
        }
        #endregion // Public Methods
        #region Overrides

        public override bool Equals(object obj)
        {
            // Compares identifiers case-insensitively and also accepts a plain identifier string,
            // so two blank references with null identifiers are equal.
            if (obj is string)
                return String.Equals(_imageId, (string)obj, StringComparison.OrdinalIgnoreCase);
            
            if (obj is SymbolReference)
                return String.Equals(_imageId, ((SymbolReference)obj)._imageId, StringComparison.OrdinalIgnoreCase);
            
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion // Overrides
        #region Query

        public IImage GetNativeImage(int imageIdx)
        {
            LoadNativeImages(false);
            if (_nativeImages != null)
            {
                if (imageIdx >= 0 && imageIdx < _nativeImages.Length)
                    return _nativeImages[imageIdx];
            }
            return null;
        }

        public int GetNativeWidth(int imageIdx)
        {
            // Reloads when there is no info or the first entry has no positive dimension, as with
            // XML whose w and h are 0. An index out of range gives 0.
            if (_nativeInfo == null || _nativeInfo.Length < 1 || !_nativeInfo[0].IsNativeSizeValid())
                LoadNativeImages(false);
            
            if (_nativeInfo != null)
            {
                if (imageIdx >= 0 && imageIdx < _nativeInfo.Length)
                    return _nativeInfo[imageIdx].Width;
            }
            return 0;
        }

        public int GetNativeHeight(int imageIdx)
        {
            if (_nativeInfo == null || _nativeInfo.Length < 1 || !_nativeInfo[0].IsNativeSizeValid())
                LoadNativeImages(false);
            
            if (_nativeInfo != null)
            {
                if (imageIdx >= 0 && imageIdx < _nativeInfo.Length)
                    return _nativeInfo[imageIdx].Height;
            }
            return 0;
        }

        public int GetNumFrames(int imageIdx)
        {
            // Unlike the size getters, this reloads only when info is entirely missing, so frame
            // counts from XML are trusted as they are.
            if (_nativeInfo == null)
                LoadNativeImages(false);

            if (_nativeInfo != null)
            {
                if (imageIdx >= 0 && imageIdx < _nativeInfo.Length)
                    return _nativeInfo[imageIdx].NumFrames;
            }
            return 0;
        }

        /// <summary>
        /// Steps to the next frame, and after an image's last frame to frame 0 of the next image,
        /// wrapping to image 0. Example: with images of 3 and 1 frames, (0,2) goes to (1,0) and
        /// then to (0,0). It needs a bitmap from InitBitmap first and keeps that bitmap's size,
        /// flags and brush.
        /// </summary>
        public IImage NextBitmap()
        {
            if (_nativeImages == null || _curBitmap == null)
                return null;

            int numSubImgs = _nativeInfo[_curImgIdx].NumFrames;
            int imgIdx = _curImgIdx;
            int subImgIdx = _curSubImgIdx;
            if (subImgIdx < numSubImgs - 1)
                ++subImgIdx;
            else
            {
                ++imgIdx;
                if (imgIdx >= _nativeImages.Length)
                    imgIdx = 0;
                subImgIdx = 0;
            }
            return SetBitmap(imgIdx, subImgIdx, _curBitmap.Width,
                             _curBitmap.Height, _sizeFlags, _bkgBrush);
        }
        #endregion // Query
        #region Public

        /// <summary>
        /// Default sizing fills the box while keeping the aspect ratio, with no background brush.
        /// </summary>
        public IImage InitBitmap(int width, int height)
        {
            return SetBitmap(_curImgIdx, _curSubImgIdx, width, height,
                             ImgSizeFlags.ResizeToFill | ImgSizeFlags.MaintainAspectRatio,
                             null);
        }

        public IImage InitBitmap(int width, int height,
                                 ImgSizeFlags flags, object bkgBrush)
        {
            return SetBitmap(_curImgIdx, _curSubImgIdx, width, height, flags, bkgBrush);
        }
        #endregion // Public
        #region Private Methods
        /// <summary>
        /// Resets the position and current bitmap and rebuilds info from the given images. With
        /// null images, SetNativeInfo returns early and leaves existing info and counts as they
        /// were.
        /// </summary>
        private void Init(string imageId, int senseId, IImage[] images,
                          MpsMediaCacheManager mngr)
        {
            _cacheMngr = mngr;
            _imageId = imageId;
            _senseId = senseId;
            _nativeImages = images;
            _curImgIdx = 0;
            _curSubImgIdx = 0;
            _curBitmap = null;
            SetNativeInfo(true);
        }
        #endregion // Private Methods
        #region Serialization

        public void Save(XmlWriter writer)
        {
            Save(writer, SymbolReference.XmlNode_Root);
        }

        public void Save(XmlWriter writer, string rootNodeName)
        {
            writer.WriteStartElement(rootNodeName);
            writer.WriteAttributeString(SymbolReference.XmlAttr_Id, this._imageId);
            writer.WriteAttributeString(SymbolReference.XmlAttr_SenseId, this._senseId.ToString());
            writer.WriteAttributeString(SymbolReference.XmlAttr_NumImages, this._numImages.ToString());
            // Writes one imgInfo child per info entry, so sizes and frame counts round-trip
            // through Load without loading images.
            if (_nativeInfo != null)
            {
                foreach (ImageInfo info in _nativeInfo)
                {
                    writer.WriteStartElement(XmlNode_ImageInfo);
                    writer.WriteAttributeString(XmlAttr_Width, info.Width.ToString());
                    writer.WriteAttributeString(XmlAttr_Height, info.Height.ToString());
                    writer.WriteAttributeString(XmlAttr_NumFrames, info.NumFrames.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        private bool Load(XPathNavigator node)
        {
            // Load Attributes
            this._imageId = node.GetAttribute(SymbolReference.XmlAttr_Id, string.Empty);
            // A missing or unparsable sense or image count becomes -1, whereas the constructors
            // use sense 0. GetSense treats both as no sense.
            this._senseId = TextConverter.Int(node.GetAttribute(SymbolReference.XmlAttr_SenseId, string.Empty), -1);
            this._numImages = TextConverter.Int(node.GetAttribute(SymbolReference.XmlAttr_NumImages, string.Empty), -1);

            List<ImageInfo> infoList = new List<ImageInfo>(10);
            XPathNodeIterator nodeIter = node.SelectChildren(XPathNodeType.Element);
            // _numFrames is recomputed as the sum of the frames attributes, and a missing width,
            // height or frames value reads as 0. Child names match case-insensitively, and other
            // children are ignored.
            _numFrames = 0;

            while (nodeIter.MoveNext())
            {
                XPathNavigator navChild = nodeIter.Current;

                if (string.Equals(navChild.Name, XmlNode_ImageInfo, StringComparison.OrdinalIgnoreCase))
                {
                    int numFrames = TextConverter.Int(navChild.GetAttribute(XmlAttr_NumFrames, string.Empty), 0);
                    _numFrames += numFrames;
                    infoList.Add(new ImageInfo(TextConverter.Int(navChild.GetAttribute(XmlAttr_Width, string.Empty), 0),
                                               TextConverter.Int(navChild.GetAttribute(XmlAttr_Height, string.Empty), 0),
                                               numFrames));
                }
            }
            this._nativeInfo = infoList.ToArray();

            return true;
        }
        #endregion // Serialization

        /// <summary>
        /// Gets the bitmap, then swaps it in. The old proxy is disposed unless GetBitmap returned
        /// that same proxy. On a null result nothing changes and the previous state is kept.
        /// </summary>
        private IImage SetBitmap(int imgIdx, int imgSubIdx, int width, int height,
                                 ImgSizeFlags flags, object bkgBrush)
        {
            IImage curBitmap = GetBitmap(imgIdx, imgSubIdx, width, height, flags, bkgBrush);
            if (curBitmap == null)
                return null;

            if (_curBitmap != null && _curBitmap != curBitmap)
            {
                _curBitmap.Dispose();
                _curBitmap = null;
            }

            // The previous brush is disposed only when it differs from the new one, so passing the
            // same brush again keeps it alive.
            IDisposable prevBrush = _bkgBrush as IDisposable;
            if (prevBrush != null && _bkgBrush != bkgBrush)
            {
                prevBrush.Dispose();
                _bkgBrush = null;
            }

            // A new bitmap is wrapped in a proxy; a reused current bitmap is kept as it is.
            if (_curBitmap != curBitmap)
                _curBitmap = new RefCountedImageProxy(curBitmap);
            _curWidth = width;
            _curHeight = height;
            _curImgIdx = imgIdx;
            _curSubImgIdx = imgSubIdx;
            _sizeFlags = flags;
            _bkgBrush = bkgBrush;
            return _curBitmap;
        }

        private IImage GetBitmap(int imgIdx, int imgSubIdx, int width, int height,
                             ImgSizeFlags flags, object bkgBrush)
        {
            // Fast path: the same position and the same size return the current proxy, which
            // SetBitmap then recognises and keeps.
            if (_curBitmap != null &&
                imgIdx == _curImgIdx && imgSubIdx == _curSubImgIdx &&
                width == _curBitmap.Width && height == _curBitmap.Height)
            {
                return _curBitmap;
            }

            // The global cache is keyed by identifier, image and frame index, and size. A hit
            // skips loading the native images.
            if (LWDataManager.ImageCache != null)
            {
                IImage checkImage = LWDataManager.ImageCache.GetImage(_imageId, imgIdx, imgSubIdx, width, height);
                if (checkImage != null)
                    return checkImage;
            }

            LoadNativeImages(false);
            if (_nativeImages == null || _nativeImages.Length == 0)
                return null;

            ValidateWidthHeight(ref width, ref height);

            // Out-of-range indexes are clamped rather than rejected: with 3 images, -1 becomes 0
            // and 5 becomes 2. Frame indexes are clamped the same way.
            if (imgIdx < 0)
                imgIdx = 0;
            if (imgIdx >= _nativeImages.Length)
                imgIdx = _nativeImages.Length - 1;
            IImage nativeImage = _nativeImages[imgIdx];
            if (nativeImage == null)
                return null;

            int numSubSymbols = _nativeInfo[imgIdx].NumFrames;
            if (imgSubIdx < 0)
                imgSubIdx = 0;
            if (imgSubIdx >= numSubSymbols)
                imgSubIdx = numSubSymbols - 1;
            
            // Selecting a frame changes the shared native image itself, so that frame stays
            // selected for later calls on the same image.
            if (numSubSymbols > 1)
                nativeImage.SetImageFrame(imgSubIdx);

            IImage tmpBitmap = null;
            // With no flags and no brush, the native image is reused through a
            // ManualDisposeImageProxy, but only when it is the current image and already the
            // requested size. Otherwise a resized copy is made.
            if (flags == 0 && bkgBrush == null)
            {
                tmpBitmap = _nativeImages[imgIdx];
                if (tmpBitmap == null || imgIdx != _curImgIdx ||
                    width != tmpBitmap.Width || height != tmpBitmap.Height)
                {
                    tmpBitmap = null;
                }
                else
                    tmpBitmap = new ManualDisposeImageProxy(tmpBitmap);
            }
            if (tmpBitmap == null)
                tmpBitmap = nativeImage.ResizeImage(width, height, flags, bkgBrush);
            
            // Each newly produced bitmap is stored in the cache under the clamped indexes.
            if (LWDataManager.ImageCache != null)
                LWDataManager.ImageCache.SetImage(_imageId, imgIdx, imgSubIdx, tmpBitmap);
            return tmpBitmap;
        }

        /// <summary>
        /// Loaded images count as available. Otherwise it asks the cache manager if one was given,
        /// and the language manager's symbol records if not.
        /// </summary>
        private bool HasImageAvailable()
        {
            if (String.IsNullOrEmpty(_imageId))
                return false;
            if (_nativeImages != null)
                return true;
            if (_cacheMngr == null)
                return LWDataManager.LanguageManager.HasSymbolRecord(_imageId);
            return _cacheMngr.HasImageAvailable(_imageId);
        }

        /// <summary>
        /// With alwaysLoad false and images present, this only fills in missing info. Otherwise it
        /// tries the cache manager, then the language manager if the result is still null and the
        /// identifier is not blank, and rebuilds info from the result. False means no images were
        /// found.
        /// </summary>
        private bool LoadNativeImages(bool alwaysLoad)
        {
            if (!alwaysLoad && _nativeImages != null)
                return SetNativeInfo(false);
            
            if (_cacheMngr != null)
                _nativeImages = _cacheMngr.LoadImages(_imageId);
            
            if (_nativeImages == null && !string.IsNullOrEmpty(_imageId))
                _nativeImages = LWDataManager.LanguageManager.GetImages(_imageId);
            
            if (_nativeImages == null)
                return false;
            
            return SetNativeInfo(true);
        }

        /// <summary>
        /// Builds one ImageInfo per native image and sums the frames, so images with 3 and 1 frames
        /// give _numImages 2 and _numFrames 4. A null entry gives 0×0 with 0 frames. With alwaysSet
        /// false, existing info, possibly from XML, is kept.
        /// </summary>
        private bool SetNativeInfo(bool alwaysSet)
        {
            if (!alwaysSet && _nativeInfo != null)
                return true;
            
            if (_nativeImages == null)
                return false;

            _numImages = _nativeImages.Length;
            _numFrames = 0;
            _nativeInfo = new ImageInfo[_numImages];
            for (int i = 0; i < _numImages; ++i)
            {
                _nativeInfo[i] = new ImageInfo(_nativeImages[i]);
                _numFrames += _nativeInfo[i].NumFrames;
            }

            return true;
        }
        #region Static Methods

        public static bool IsValid(SymbolReference symbolRef)
        {
            return symbolRef != null && symbolRef.HasValidSymbol;
        }

        public static bool IsValidOrBlank(SymbolReference symbolRef)
        {
            return symbolRef != null && symbolRef.HasValidOrBlankSymbol;
        }

        public static SymbolReference GetSymbolRefFromLegacySymbol(LegacySymbol legacySymbol)
        {
            if (legacySymbol == null)
                return null;
            
            return new SymbolReference(legacySymbol.Identifier);
        }

        /// <summary>
        /// A blank identifier maps to a parameterless LegacySymbol rather than null; only a null
        /// reference gives null.
        /// </summary>
        public static LegacySymbol GetLegacySymbolFromSymbolRef(SymbolReference symbolRef)
        {
            if (symbolRef == null)
                return null;

            if (String.IsNullOrEmpty(symbolRef.Identifier))
                return new LegacySymbol();

            return new LegacySymbol(symbolRef.Identifier);
        }

        public IImage GetLibraryImage(int imgIdx)
        {
            return LWDataManager.LanguageManager.GetImage(this.Identifier, imgIdx);
        }

        public IImage GetLibraryBitmap(int width, int height)
        {
            return GetLibraryBitmap(0, width, height,
                                    ImgSizeFlags.ResizeToFill | ImgSizeFlags.MaintainAspectRatio,
                                    null);
        }

        public IImage GetLibraryBitmap(int width, int height, object bkgBrush)
        {
            return GetLibraryBitmap(0, width, height,
                                    ImgSizeFlags.ResizeToFill | ImgSizeFlags.MaintainAspectRatio,
                                    bkgBrush);
        }

        public IImage GetLibraryBitmap(int imgIdx, int width, int height)
        {
            return GetLibraryBitmap(imgIdx, width, height,
                                    ImgSizeFlags.ResizeToFill | ImgSizeFlags.MaintainAspectRatio,
                                    null);
        }

        /// <summary>
        /// Bypasses the native images, the current bitmap and the cache: each call fetches from the
        /// language manager and resizes anew.
        /// </summary>
        public IImage GetLibraryBitmap(int imgIdx, int width, int height,
                                       ImgSizeFlags flags, object bkgBrush)
        {
            ValidateWidthHeight(ref width, ref height);
            IImage nativeImage = LWDataManager.LanguageManager.GetImage(this.Identifier, imgIdx);
            return nativeImage.ResizeImage(width, height, flags, bkgBrush);
        }

        /// <summary>
        /// Positive sizes under 10 are raised to 10, so 4×200 becomes 10×200. Zero and negative
        /// values pass through unchanged.
        /// </summary>
        private void ValidateWidthHeight(ref int width, ref int height)
        {
            // Image proxies use 0 to signal that the native resolution should be used.
            // NOTE: Currently image proxies ignore 0 when being passed in, it is only
            // used internally; ultimately they may support 0 or a subset of dimensions being
            // specified.
            if (width > 0 && width < 10)
                width = 10;
            if (height > 0 && height < 10)
                height = 10;
        }

        public Symbol GetSymbol()
        {
            return LWDataManager.LanguageManager.GetSymbol(this.Identifier);
        }

        public Sense GetSense()
        {
            // Sense numbers of 0 or below, including the -1 that Load sets, mean no sense.
            if (_senseId <= 0)
                return null;
            return LWDataManager.LanguageManager.GetSense(_senseId.ToString());
        }

        public static bool AreEquivalent(SymbolReference symbolRef1, SymbolReference symbolRef2)
        {
            // Two nulls are equivalent, and one null is not. Unlike Equals, identifiers are
            // compared case-sensitively.
            if (symbolRef1 == null || symbolRef2 == null)
                return symbolRef1 == symbolRef2;

            return (String.CompareOrdinal(symbolRef1.Identifier, symbolRef2.Identifier) == 0);
        }

        /// <summary>
        /// Plain record of size and frame count. One built from a null image keeps 0 width, 0
        /// height and 0 frames.
        /// </summary>
        private class ImageInfo
        {
            public int Width;
            public int Height;
            public int NumFrames;

            public ImageInfo(int width, int height, int numFrames)
            {
                Width = width;
                Height = height;
                NumFrames = numFrames;
            }

            public ImageInfo(IImage image)
            {
                if (image == null)
                    return;

                Width = image.Width;
                Height = image.Height;
                NumFrames = image.NumFrames;
            }

            /// <summary>
            /// True when either dimension is positive, so 0×50 counts as a known size.
            /// </summary>
            public bool IsNativeSizeValid()
            {
                if (Width > 0 || Height > 0)
                    return true;
                return false;
            }

            public ImageInfo Clone()
            {
                return new ImageInfo(Width, Height, NumFrames);
            }
        }

        public override string ToString()
        {
            return String.Format("{0:00000}  {1}", Identifier, SenseId);
        }

        public static SymbolReference CreateFromMarkupIdentifier(string markupIdentifier)
        {
            if (String.IsNullOrEmpty(markupIdentifier))
                return null;

            // The markup form is an identifier, optionally followed by '|' and a decimal sense:
            // "abc|12" gives identifier "abc" and sense 12. Without a pipe the sense is 0. A
            // non-numeric sense part makes Convert.ToInt32 throw.
            var pipeIndex = markupIdentifier.IndexOf('|');
            if (pipeIndex < 0)
                return new SymbolReference(markupIdentifier);

            return new SymbolReference(markupIdentifier.Substring(0, pipeIndex), Convert.ToInt32(markupIdentifier.Substring(pipeIndex + 1)));
        }
        #endregion // Static Methods
    }
}
