/*
 * View model for one editable parameter row. It holds a text or a yes/no value, and each change
 * the user makes is handed to its own debouncer, which writes through the shared
 * ParameterPresenter for the owning type's id. After a successful write, the wrapped parameter's
 * Value is updated to match and the parameter is flagged IsUpdated. Read-only parameters never
 * queue writes.
 */
using VELDELIA.MVVM;
using VELDELIARevitElement;

namespace Command_TypeParameters
{
    public class ParameterEditorViewModel : BaseViewModel
    {
        private readonly long _typeId;
        private readonly ParameterPresenter _presenter;
        private readonly Debouncer _debouncer;
        private bool _suppressWrites;

        public VELDELIARevitParameter Parameter { get; }
        public ParameterEditorKind Kind { get; }

        public string Name => Parameter.Name;
        public bool IsReadOnly => !Parameter.IsModifiable;
        public bool IsEditable => Parameter.IsModifiable;

        private string _textValue = string.Empty;
        public string TextValue
        {
            get => _textValue;
            set
            {
                // A write is queued only on a real change, outside initial seeding, and for
                // modifiable parameters.
                if (SetProperty(ref _textValue, value) && !_suppressWrites && !IsReadOnly)
                {
                    _debouncer.Call(() => PushTextWrite(value));
                }
            }
        }

        private bool _boolValue;
        public bool BoolValue
        {
            get => _boolValue;
            set
            {
                if (SetProperty(ref _boolValue, value) && !_suppressWrites && !IsReadOnly)
                {
                    _debouncer.Call(() => PushBoolWrite(value));
                }
            }
        }

        public ParameterEditorViewModel(long typeId, VELDELIARevitParameter parameter, ParameterEditorKind kind,
                                        ParameterPresenter presenter, int debounceMs = 400)
        {
            _typeId = typeId;
            Parameter = parameter;
            Kind = kind;
            _presenter = presenter;
            _debouncer = new Debouncer(debounceMs);

            // The constructor assigns the backing fields directly, inside the suppress window, so
            // seeding the initial value never queues a write back to Revit.
            _suppressWrites = true;
            if (kind == ParameterEditorKind.YesNo)
            {
                // An int is true when non-zero and a bool passes through; anything else, such as
                // null, gives false. For example, a Value of 1 gives true and 0 gives false.
                _boolValue = parameter.Value is int i ? i != 0 : (parameter.Value is bool b && b);
            }
            else
            {
                _textValue = _presenter.Format(parameter);
            }
            _suppressWrites = false;
        }

        private void PushTextWrite(string input)
        {
            // Input that cannot be parsed, such as unreadable text for a double parameter, is
            // dropped: nothing is written and Parameter keeps its old value, while TextValue still
            // shows what was typed.
            if (!_presenter.TryParse(Parameter, input, out var internalValue))
            {
                return;
            }
            _presenter.Write(_typeId, Name, internalValue);
            Parameter.Value = internalValue;
            Parameter.IsUpdated = true;
        }

        private void PushBoolWrite(bool value)
        {
            _presenter.Write(_typeId, Name, value);
            // Revit receives the bool, but the local copy is stored as 1 or 0, the int form the
            // constructor reads.
            Parameter.Value = value ? 1 : 0;
            Parameter.IsUpdated = true;
        }
    }
}
