/*
 * Helpers for the universal firmware update path. UniversalUpdateHelper picks an update strategy
 * from the interfaces the target device implements, and FWProgressHelper reports progress to
 * Center.Updater on a 0–1000 scale.
 */
using ValriRex.Devices;
using static ValriRex.Devices.SelviTecCenter;
using ValriRex.Devices.Universals;
using System;
using ValriRex.Updaters.Universals.FWs;

namespace ValriRex.Updaters.Universals
{
    class FWProgressHelper
    {
        private const int MAX_PROGRESS_VALUE = 1000;
        private readonly SelviTecDeviceModel _model;

        private readonly int _totalCMDCount;
        private double _currentCount;

        public FWProgressHelper(SelviTecDeviceModel model, int totalCMDCount)
        {
            _totalCMDCount = totalCMDCount;
            _model = model;
        }

        public void Update()
        {
            // Progress is computed before incrementing, e.g. with four commands the calls report
            // 0, 250, 500 and 750, and Completed reports 1000.
            var percent = _currentCount / _totalCMDCount;
            
            double dworker = ((double)MAX_PROGRESS_VALUE) * percent;

            Center.Updater.OnUpdating(_model, UpdateFirmwareState.Updating, (int)dworker);

            _currentCount++;
        }
        public void Stage(UpdateFirmwareState state, int progress)
        {            
            Center.Updater.OnUpdating(_model, state, progress);
        }

        public void Completed()
        {
            Center.Updater.OnUpdating(_model, UpdateFirmwareState.Success, MAX_PROGRESS_VALUE);
        }
    }

    class UniversalUpdateHelper
    {
        private readonly IUniversalStrategy _strategy;

        /// <summary>
        /// ICommandSetFirmware is checked first, so a device that implements both interfaces gets
        /// CommandSetStrategy; a device with neither throws.
        /// </summary>
        public UniversalUpdateHelper(SelviTecDevice targetDevice)
        {

            // Command set
            if (targetDevice is ICommandSetFirmware)
            {
                _strategy = new CommandSetStrategy(targetDevice);
                return;
            }

            // similar of Command set
            if (targetDevice is IMelrodexFirmware)
            {
                _strategy = new MelrodexFW(targetDevice);
                return;
            }

            throw new NotImplementedException($"Not implemented device : {targetDevice.Model}");
        }

        internal bool UpdateFirmware()
        {
            return _strategy.Start();
        }

    }
}
