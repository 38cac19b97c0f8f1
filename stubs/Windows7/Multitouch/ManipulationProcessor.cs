// Stands in for the ManipulationProcessor of the Windows 7 Multitouch .NET interop library
// (Windows7.Multitouch.dll, which wraps the Windows 7 COM manipulation processor). This one hands
// the work on to .NET 4's System.Windows.Input.Manipulations.ManipulationProcessor2D.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Input.Manipulations;

namespace Windows7.Multitouch.Manipulation
{
    /// <summary>
    /// The manipulations a processor computes; the bits match Manipulations2D.
    /// </summary>
    [Flags]
    public enum ProcessorManipulations
    {
        NONE = 0,
        TRANSLATE_X = 1,
        TRANSLATE_Y = 2,
        SCALE = 4,
        ROTATE = 8,
        ALL = TRANSLATE_X | TRANSLATE_Y | SCALE | ROTATE
    }

    /// <summary>
    /// The change since the previous delta: translation in the input's units, scale as a factor
    /// (1 = no change) and rotation in radians.
    /// </summary>
    public class ManipulationDeltaEventArgs : EventArgs
    {
        internal ManipulationDeltaEventArgs(SizeF translationDelta, float scaleDelta, float rotationDelta)
        {
            TranslationDelta = translationDelta;
            ScaleDelta = scaleDelta;
            RotationDelta = rotationDelta;
        }

        public SizeF TranslationDelta { get; private set; }
        public float ScaleDelta { get; private set; }
        public float RotationDelta { get; private set; }
    }

    /// <summary>
    /// Follows the fingers (manipulators) that went down and raises ManipulationDelta as they
    /// move. Moves and ups of a finger that never went down are ignored.
    /// </summary>
    public class ManipulationProcessor
    {
        readonly ManipulationProcessor2D _processor;
        readonly Dictionary<uint, PointF> _manipulators = new Dictionary<uint, PointF>();
        readonly Stopwatch _clock = Stopwatch.StartNew();

        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        public ManipulationProcessor(ProcessorManipulations supportedManipulations)
        {
            _processor = new ManipulationProcessor2D((Manipulations2D)(int)supportedManipulations);
            _processor.Delta += new EventHandler<Manipulation2DDeltaEventArgs>(processor_Delta);
        }

        public void ProcessDown(uint manipulatorId, PointF location)
        {
            _manipulators[manipulatorId] = location;
            Process();
        }

        public void ProcessMove(uint manipulatorId, PointF location)
        {
            if (_manipulators.ContainsKey(manipulatorId))
            {
                _manipulators[manipulatorId] = location;
                Process();
            }
        }

        public void ProcessUp(uint manipulatorId, PointF location)
        {
            if (_manipulators.ContainsKey(manipulatorId))
            {
                // The last position counts before the finger leaves.
                _manipulators[manipulatorId] = location;
                Process();
                _manipulators.Remove(manipulatorId);
                Process();
            }
        }

        /// <summary>
        /// ManipulationProcessor2D takes the whole set of fingers down at each step, with a
        /// timestamp in 100 ns ticks.
        /// </summary>
        void Process()
        {
            var manipulators = new List<Manipulator2D>();
            foreach (var pair in _manipulators)
            {
                manipulators.Add(new Manipulator2D((int)pair.Key, pair.Value.X, pair.Value.Y));
            }
            _processor.ProcessManipulators(_clock.Elapsed.Ticks, manipulators);
        }

        void processor_Delta(object sender, Manipulation2DDeltaEventArgs e)
        {
            if (ManipulationDelta != null)
            {
                ManipulationDelta(this, new ManipulationDeltaEventArgs(
                    new SizeF(e.Delta.TranslationX, e.Delta.TranslationY), e.Delta.ScaleX, e.Delta.Rotation));
            }
        }
    }
}
