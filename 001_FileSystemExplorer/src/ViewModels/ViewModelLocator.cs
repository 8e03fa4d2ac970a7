using File_System_Explorer.Core;
using File_System_Explorer.Models;

namespace File_System_Explorer.ViewModels
{
    /// <summary>
    /// Creates the data store, the view models and then the engine, which writes to the view
    /// models from its constructor.
    /// </summary>
    public class ViewModelLocator
    {
        private readonly HexViewModel _hexViewModel;
        private readonly InfoViewModel _infoViewModel;
        private readonly EngineViewModel _engineViewModel;
        private readonly DebugTraceViewModel _dbViewModel;
        private readonly Engine _engine;

        public ViewModelLocator()
        {
            // The engine view model and the engine share this one Exploration, so both see the
            // same tree and helper items.
            Exploration exploration = new Exploration();
            _hexViewModel = new HexViewModel(new HexData(), new HelperSelection());
            _infoViewModel = new InfoViewModel(new InfoPanel());
            _dbViewModel = new DebugTraceViewModel(new DebugTrace());
            _engineViewModel = new EngineViewModel(exploration);
            // The engine comes last because its constructor writes to the view models through this
            // locator; the engine view model gets its Engine only afterwards.
            _engine = new Engine(this, exploration);
            _engineViewModel.Engine = _engine;
        }

        public object hexViewModel
        {
            get { return _hexViewModel; }
        }

        public object infoViewModel
        {
            get { return _infoViewModel; }
        }

        public object engineViewModel
        {
            get { return _engineViewModel; }
        }

        public object dbViewModel
        {
            get { return _dbViewModel; }
        }

        public Engine Engine
        {
            get { return _engine; }
        }
    }
}
