/*
 * Exposes the design surface to an outside UI as one object. Most methods forward straight to
 * DesignMode, while atom reads and writes go through IAtomPropertyService and come back as
 * AtomValues. The constructor subscribes to DesignMode and app UI events and re-raises each one as
 * a plain event of this class, so listeners never touch DesignMode directly. Two flags stop calls
 * made through this class from echoing back: no DesignToolChanged is raised while SetCurrentTool
 * runs, and no SelectedAtomsChanged is raised while SetAtomValues runs. The remaining methods
 * validate object names, add media files to the project and trigger file compaction.
 */
using Autofac;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Design.AtomProperties;
using PelteMex.Rubicon.Design.DesignToolProviders;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Themes;
using ProjectSys;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Design
{
    [RubiconObjectProxyable]
    public class DesignerInterface
    {
        private readonly IAppMngr _appMngr;
        private readonly IActivityCompactor _activityCompactor;
        private readonly Func<PagePrintManager> _printManagerFactory;
        private readonly DesignMode _designMode;
        private readonly IAtomPropertyService _atomPropertyService;
        /// <summary>
        /// True only while SetCurrentTool runs; OnDesignToolChanged reads it to drop the tool
        /// change that this call itself causes.
        /// </summary>
        private bool _isChangingTool = false;
        /// <summary>
        /// True from the start of SetAtomValues until its task finishes, including across its
        /// await; OnSelectedAtomsChanged drops selection changes raised in that window.
        /// </summary>
        private bool _isChangingAtomProperties = false;
        private readonly MpsContext _projectContext;
        private readonly IAtomLookup _atomLookup;

        public event Action<DesignToolType> DesignToolChanged;
        public event Action SelectedAtomsChangedStarted;
        public event Action<AtomValues[]> SelectedAtomsChanged;
        public event Action PageUpdated;
        public event Action EditActionsSelected;
        public event Action<DesignToolType> AtomAdded;
        public event Action<string, string> EditSymbolSelected;
        public event CurrentZoomChangedEventHandler CurrentZoomChanged;

        public DesignerInterface(
            DesignMode designMode,
            IAtomPropertyService atomPropertyService,
            IAppMngr appMngr,
            IActivityCompactor activityCompactor,
            Func<PagePrintManager> printManagerFactory,
            MpsContext projectContext,
            IAtomLookup atomLookup)
        {
            _appMngr = appMngr;
            _activityCompactor = activityCompactor;
            _printManagerFactory = printManagerFactory;
            _designMode = designMode;
            _atomPropertyService = atomPropertyService;
            _projectContext = projectContext;
            _atomLookup = atomLookup;

            // The lambdas unpack the event args, so the re-raised events carry only the tool type
            // and the symbol family and id pair.
            _designMode.DesginToolChanged += (sender, args) => OnDesignToolChanged(args.CurrentTool);
            _designMode.SelectionListChanged += OnSelectedAtomsChanged;
            _designMode.EditActionsSelected += OnEditActionsSelected;
            _designMode.EditSymbolSelected += (sender, args) => OnEditSymbolSelected(args);
            _designMode.AtomAdded += OnAtomAdded;
            _designMode.CurrentZoomChanged += OnCurrentZoomChanged;
            _appMngr.AppUI.OnPageUpdated += OnPageUpdated;
        }

        public PagePrintManager GetPrintManager()
        {
            return _printManagerFactory();
        }

        public DesignToolType GetCurrentTool()
        {
            return _designMode.CurrentTool;
        }

        public void SetCurrentTool(DesignToolType designToolType)
        {
            // Set before assigning the tool so that any tool-change notification DesignMode raises
            // during the assignment is not re-raised; finally clears it even if the assignment
            // throws.
            _isChangingTool = true;
            try
            {
                _designMode.CurrentTool = designToolType;
            }
            finally
            {
                _isChangingTool = false;
            }
        }

        private void OnDesignToolChanged(DesignToolType tool)
        {
            if (!_isChangingTool)
            {
                DesignToolChanged?.Invoke(tool);
            }
        }
        private void OnPageUpdated()
        {
            PageUpdated?.Invoke();
        }

        private void OnEditActionsSelected()
        {
            EditActionsSelected?.Invoke();
        }

        private void OnAtomAdded(DesignToolType atomType)
        {
            AtomAdded?.Invoke(atomType);
        }

        private void OnEditSymbolSelected((string symbolFamily, string symbolId) args)
        {
            EditSymbolSelected?.Invoke(args.symbolFamily, args.symbolId);
        }

        public AtomValues GetAtom(string atomId)
        {
            return _atomPropertyService.GetAtomPropertyValues(atomId);
        }

        /// <summary>
        /// Reads the summary text straight from the atom found by id, bypassing the property
        /// service, and returns null when no atom has that id.
        /// </summary>
        public string GetAtomTextPlain(string atomId)
        {
            var atom = _atomLookup.FindAtomById(atomId);
            // Status, caption with no option
            // Most atoms in the designer are becoming placeholders, allowing the user to only change the values of an atom 
            // with AtomPropertyService. However, there will always be some cases where we need to grab an unmodified text string 
            // such as setting the placeholder text. The easiest solution for these cases was to check <TTSSummary/> for the 
            // unaltered text
            string text = atom?.GetText(GetTextType.Summary);
            return text;
        }

        /// <summary>
        /// Maps the current DesignMode selection to property values. It returns null when there is
        /// no selection list and leaves out atoms the service returns null for, so the array can be
        /// shorter than the selection.
        /// </summary>
        public AtomValues[] GetSelectedAtoms()
        {
            var list = _designMode.SelectionList;

            if (list == null)
            {
                return null;
            }

            return list
                .Select(l => _atomPropertyService.GetAtomPropertyValues(l.Atom.UniqueId))
                .Where(a => a != null)
                .ToArray();
        }

        /// <summary>
        /// Returns one freshly read AtomValues per entry of values, in the same order, without
        /// filtering out nulls.
        /// </summary>
        public async Task<AtomValues[]> SetAtomValues(AtomValueChanges[] values, PropertyUndoType undoType = PropertyUndoType.AddProperty)
        {
            _isChangingAtomProperties = true;
            try
            {
                // The order matters: the open in-place edit is completed before the service
                // writes, and DesignMode gets the changed atoms and undoType only after the write
                // has finished.
                _designMode.CompleteOpenEditInPlace(true);
                var atoms = await _atomPropertyService.SetAtomPropertyValues(values);
                _designMode.OnPropertyChange(atoms, undoType);

                // We deserialize our atoms on a new ApplicationMode property bag, so we need
                // to grab the updated version of the atoms we just changed before notifying
                // the UI
                return values.Select(v => _atomPropertyService.GetAtomPropertyValues(v.AtomId)).ToArray();
            }
            finally
            {
                _isChangingAtomProperties = false;
            }
        }

        public bool HasUnsavedChanges()
        {
            return _designMode.HasUnsavedChanges();
        }

        public void SaveOpenPages()
        {
            _designMode.SaveOpenPages();
        }

        public System.Drawing.Size? GetCurrentPageSize()
        {
            return _designMode.GetCurrentPageSize();
        }

        public void ResizeCurrentPage(System.Drawing.Size newSize)
        {
            _designMode.ResizeCurrentPage(newSize);
        }

        public bool Undo()
        {
            return _designMode.Undo();
        }

        public bool Redo()
        {
            return _designMode.Redo();
        }

        public void ZoomIn()
        {
            _designMode.OnMenuZoomIn();
        }

        public void ZoomOut()
        {
            _designMode.OnMenuZoomOut();
        }

        public void SetZoom(float zoom)
        {
            _designMode.Zoom(zoom);
        }

        public void AddTab()
        {
            _designMode.AddTab();
        }

        public void RemoveTab()
        {
            _designMode.RemoveTab();
        }

        /// <summary>
        /// Checks in two stages: the component-name syntax rule first, then the main window's own
        /// check, which runs only for names that pass the syntax rule. For example, null or ""
        /// gives Blank, a name that breaks the rule gives Invalid, and a name the main window
        /// rejects gives Duplicate with ResponseRequired set.
        /// </summary>
        public ObjectNameValidationResponse IsValidObjectName(string name)
        {
            var validationResult = new ObjectNameValidationResponse();
            if (!NameValidator.NameIsValid(NameValidator.Type.ComponentName, name))
            {
                validationResult.Success = false;
                if (name == null || name.Length <= 0)
                {
                    validationResult.Error = ObjectNameErrorType.Blank;
                }
                else
                {
                    validationResult.Error = ObjectNameErrorType.Invalid;
                }
            }
            else if (!_appMngr.AppUI.CurrentWindow.MainWindow.IsValidName(name))
            {
                validationResult.Success = false;
                validationResult.ResponseRequired = true;
                validationResult.Error = ObjectNameErrorType.Duplicate;
            }

            return validationResult;
        }

        /// <summary>
        /// Compacts only when the compactor reports it should; the flag is inverted before being
        /// passed on, so close = true calls CompactFile(false).
        /// </summary>
        public void CompactFileIfNeeded(bool close)
        {
            if (_activityCompactor.ShouldCompact())
            {
                _activityCompactor.CompactFile(!close);
            }
        }

        private void OnSelectedAtomsChangedStarted()
        {
            SelectedAtomsChangedStarted?.Invoke();
        }

        /// <summary>
        /// Does nothing while SetAtomValues runs, or when nobody listens, so no property lookups
        /// are made for no one. Listeners first get SelectedAtomsChangedStarted, then an array with
        /// one GetAtom result per selected item.
        /// </summary>
        private void OnSelectedAtomsChanged(DesignSelectionList list)
        {
            if (!_isChangingAtomProperties && SelectedAtomsChanged != null)
            {
                OnSelectedAtomsChangedStarted();
                SelectedAtomsChanged?.Invoke(list.Select(i => GetAtom(i.Atom.UniqueId)).ToArray());
            }
        }

        private void OnCurrentZoomChanged(float currentZoom)
        {
            CurrentZoomChanged?.Invoke(currentZoom);
        }

        /// <summary>
        /// Returns the path to store for a media file. It returns the same filePath when the media
        /// manager already has a record by that reference name, and the result of
        /// CreateEmbeddedLink when the file exists on disk. It returns an empty string otherwise,
        /// including for a null path or a missing media manager.
        /// </summary>
        public string AddMedia(string filePath)
        {
            string mediaPath = "";

            var cacheManager = _projectContext.MediaManager;
            if (filePath != null)
            {
                // if the background is already in the mp file, just leave it.
                if (cacheManager != null)
                {
                    if (cacheManager.GetRecordByRefName(filePath, out string dataRootRelativeFilePath) != null)
                    {
                        mediaPath = filePath;
                    }
                    else if (File.Exists(filePath))
                    {
                        mediaPath = cacheManager.CreateEmbeddedLink(filePath, null);
                    }
                }
            }

            return mediaPath;
        }

        public void AlignAtom(AlignmentType alignmentType)
        {
            _designMode.AlignAtom(alignmentType);
        }
    }

    /// <summary>
    /// Result of IsValidObjectName. It starts as a success with no response required, and Error has
    /// meaning only when Success is false.
    /// </summary>
    public class ObjectNameValidationResponse
    {
        public ObjectNameValidationResponse()
        {
            Success = true;
            ResponseRequired = false;
        }

        public bool Success { get; set; }
        public bool ResponseRequired { get; set; }
        public ObjectNameErrorType Error { get; set; }
    }
}
