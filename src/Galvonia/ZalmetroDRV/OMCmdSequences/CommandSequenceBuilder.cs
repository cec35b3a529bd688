/*
 * Assembles the command builder that matches a device. A switch on device type picks a factory
 * method, and each method gets a base CommandBuilder from the shared static factory and attaches
 * the file, list and drawing sub-builders that family supports. Legic, ISO transponder and
 * belt-printer builders are added when the classic device options enable them. Replacing the
 * static _factory changes which implementations every later call produces.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Drawing;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Files;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Legic;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.List;

using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.IsoTXP;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.BeltPrinter;

using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences
{
    /// <summary>
    /// OMMC Builder classes
    /// </summary>
    internal abstract class CommandSequenceBuilder
    {
        /// <summary>
        /// Shared by all calls. The methods below cast what it returns to Classic.CommandBuilder,
        /// so a replacement factory must still return that type or the cast throws
        /// InvalidCastException.
        /// </summary>
        internal static Classic.StdCommandSequenceFactory _factory = new Classic.StdCommandSequenceFactory();


        /// <summary>
        /// Creates a command builder
        /// </summary>
        /// <param name="device">device description to build device specific commands</param>
        /// <returns>a command builder</returns>
        static public ICommands CreateCommandBuilder(IDevice device)
        {
            ICommands builder = null;
            GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType devType = device.DeviceType;
            System.Version devVersion = device.Version;
            // Options stay null unless the device is an IClassicDevice. Only the MAX and LEO_2
            // paths pass them on, and BuildOptions reads their properties, so those device types
            // need a classic device.
            IDeviceOptions options = null;
            GALVONIA.ZalmetroDRV.Devices.Classic.IClassicDevice classicDevice = device as GALVONIA.ZalmetroDRV.Devices.Classic.IClassicDevice;
            if (classicDevice != null)
                options = ((GALVONIA.ZalmetroDRV.Devices.Classic.IClassicDevice)device).Options;

            switch (device.DeviceType)
            {
                // MAX and LEO_2 get file, list, drawing and optional feature builders. DON gets
                // file, list and drawing without options, LEO and OMT get drawing only, SOL uses
                // the Hermes builder, and any other type gets a bare CommandBuilder.
                case GALVONIADeviceType.MAX: builder = CreateMAXCommandBuilder(devType, devVersion, options); break;
                case GALVONIADeviceType.DON: builder = CreateDONCommandBuilder(devType, devVersion); break;
                case GALVONIADeviceType.LEO: builder = CreateLEOCommandBuilder(); break;
                case GALVONIADeviceType.LEO_2: builder = CreateLEO2CommandBuilder(devType, devVersion, options); break;
                case GALVONIADeviceType.SOL: builder = _factory.CreateSolCommandBuilder(); break;
                case GALVONIADeviceType.OMT: builder = CreateOMTCommandBuilder(); break;
                default: builder = new CommandBuilder(); break;
            }
            // A command list is attached only when the device reports no version. With a version,
            // the builder is returned as created, and an existing CommandList is never replaced.
            if (device.Version != null) return builder;
            if (builder.CommandList == null) builder.CommandList = ProtocolFactory.CreateCommandList();
            return builder;
        }

        static public IDonCommands CreateDONCommandBuilder(GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType deviceType, System.Version deviceVersion)
        {
            Classic.CommandBuilder cmdBuilder = (Classic.CommandBuilder)_factory.CreateDONCommandBuilder();
            cmdBuilder.File = _factory.CreateFileCommands(cmdBuilder);
            // DON, LEO_2 and MAX cast the drawing builder to IDrawingCommands20, so the factory's
            // drawing builder must implement that interface for these families.
            cmdBuilder.List = _factory.CreateListCommands(cmdBuilder);
            ((IDonCommands)cmdBuilder).Drawing = (IDrawingCommands20)_factory.CreateDrawingCommands(cmdBuilder);
            return cmdBuilder;
        }


        static public ILeoCommands CreateLEOCommandBuilder()
        {
            Classic.CommandBuilder builder = (Classic.CommandBuilder)_factory.CreateLEOCommandBuilder();
            ((ILeoCommands)builder).Drawing = _factory.CreateDrawingCommands(builder);
            return builder;
        }

        /// <summary>
        /// Each option flag adds its builder independently. A false flag leaves the matching
        /// property as the builder already had it.
        /// </summary>
        static public void BuildOptions(IDeviceOptions options, Classic.CommandBuilder cmdBuilder)
        {
            if (options.LegicTransponderAvailable)
                cmdBuilder.Legic = _factory.CreateLegicCommands(cmdBuilder);
            if (options.ISOTransponderAvailable)
                cmdBuilder.IsoTxp = _factory.CreateIsoTxpCommands(cmdBuilder);
            if (options.BluetoothAvailable)
                cmdBuilder.BeltPrinter = _factory.CreateBeltPrinterCommands(cmdBuilder);
        }

        static public ILeo2Commands CreateLEO2CommandBuilder(GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType deviceType, System.Version deviceVersion, IDeviceOptions deviceOptions)
        {
            Classic.CommandBuilder builder = (Classic.CommandBuilder)_factory.CreateLEO2CommandBuilder();
            builder.File = _factory.CreateFileCommands(builder);
            builder.List = _factory.CreateListCommands(builder);
            ((ILeo2Commands)builder).Drawing = (IDrawingCommands20)_factory.CreateDrawingCommands(builder);
            BuildOptions(deviceOptions, builder);
            return builder;
        }

        static public IMaxCommands CreateMAXCommandBuilder(GALVONIA.ZalmetroDRV.Devices.GALVONIADeviceType deviceType, System.Version deviceVersion,
                                                           IDeviceOptions deviceOptions)
        {
            Classic.CommandBuilder builder = (Classic.CommandBuilder)_factory.CreateMAXCommandBuilder();
            builder.File = _factory.CreateFileCommands(builder);
            builder.List = _factory.CreateListCommands(builder);
            ((IMaxCommands)builder).Drawing = (IDrawingCommands20)_factory.CreateDrawingCommands(builder);
            BuildOptions(deviceOptions, builder);
            return builder;
        }

        static public IOmtCommands CreateOMTCommandBuilder()
        {
            Classic.CommandBuilder builder = (Classic.CommandBuilder)_factory.CreateOMTCommandBuilder();
            ((IOmtCommands)builder).Drawing = _factory.CreateDrawingCommands(builder);
            return builder;
        }


    }
}
