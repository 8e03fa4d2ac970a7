/*
 * Holds the currently selected tree artifact in an Assisticant observable, so views tracking
 * SelectedArtifact update when it changes.
 */
using Assisticant.Fields;

namespace File_System_Explorer.Models {
    public class TreeSelection {

        public IArtifact SelectedArtifact { get { return _selectedArtifact.Value; } set { _selectedArtifact.Value = value; } }

        private readonly Observable<IArtifact> _selectedArtifact = new Observable<IArtifact>();

        public TreeSelection() {
        }
    }
}
