/*
 * Exposes audio settings through WMI as a singleton management provider, and answers XML Get, Put
 * and Exec request documents for the same settings. Each task decodes its document with
 * DocumentParser, refuses rollback, sends every directive to an evaluate method chosen by the
 * upper-cased name, and serializes one response item per directive into xmlResponse. The settings
 * live as values under GlobalDefinitions.AppSyncKey in the local machine registry. Readers return
 * the status values; each writer first resets every Mgmt-* command value to NoChange, then writes
 * its own command and a flow flag, and all writers but restoreDefaults also update the matching
 * status value. The WMI probes and the XML tasks share these private helpers, and the constructor
 * registers the provider with the shared State only when it is not yet registered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using com.hp.siam.contracts;
using com.hp.siam.models;
using System.Management.Instrumentation;
using com.hp.siam.core;
using System.Threading;
using System.Reflection;
using com.hp.siam;

using CxAudioSvc.Util;
using Microsoft.Win32;

namespace com.hp.siam.provider
{
    [ManagementEntity(Name = "SW_ManagedAudio", Singleton = true), System.Management.Instrumentation.ManagementQualifier("Description", Value = "Audio Management Provider")]
    public sealed class SW_ManagedAudio : SW_ManagedServiceBase, IzGenericSingletonServiceContract
    {
        #region Constants

        internal const String name = "HP Audio Provider";                       // Intentionally included to remain consistent with lower level provider. No dependency is created between the providers. Just a friendly name.
        internal const String identifier = "Callario/HP Audio Management";      // Unique identifier for this STAMP provider
        internal const String version = "1.0.7.0"; //lower level provider is not versioned use our own internal number to track changes
        internal const String correlationId = "CD42D628-5953-43C8-9B21-AD123DACE1B0"; // Custom GUID that needs to be unique across all STAMP Providers
        internal const String publisher = "Callario Systems, Inc.";               // Unique provider publisher name

        #endregion

        /// <summary>
        /// Runs when WMI binds to the singleton. It waits ten seconds and then registers with State
        /// only if State reports no registration yet, so a second bind only logs that registration
        /// already exists.
        /// </summary>
        [ManagementBind()]
        public SW_ManagedAudio()
            : base()
        {
            ID = correlationId;

            Thread.Sleep(10000);
            if (!State.IsRegistered)
            {
                State.Register(identifier, name, version, publisher, correlationId, Assembly.GetExecutingAssembly().GetType().GUID);
                CxEventLog.Log("CxService::SW_ManagedAudio -> Register OK", EventLogEntryType.Information);
            }
            else
                CxEventLog.Log("CxService::SW_ManagedAudio -> State.IsRegistered=true", EventLogEntryType.Information);
        }


        #region Instance Management Probes

        /// <summary>
        /// The four identity probes return the class constants. The Get task's PUBLISHER,
        /// DESCRIPTION, ID and VERSION items return the same constants.
        /// </summary>
        [System.Management.Instrumentation.ManagementQualifier("Description", Value = "Publisher name")]
        [ManagementProbe()]
        public override string Publisher
        {
            get { return publisher; }
        }

        [System.Management.Instrumentation.ManagementQualifier("Description", Value = "HP/Callario Audio Management")]
        [ManagementProbe()]
        public override string Description
        {
            get { return name; }
        }

        [System.Management.Instrumentation.ManagementQualifier("Description", Value = "Provider ID")]
        [ManagementProbe()]
        public override string ID
        {
            get { return correlationId; }
        }

        [System.Management.Instrumentation.ManagementQualifier("Description", Value = "Provider version")]
        [ManagementProbe()]
        public String Version
        {
            get { return version; }
        }

        /// <summary>
        /// The getter reads the ControlPanelStatus registry value. The setter logs the request and
        /// then discards the code from enableAudioControlPanel, so a failed registry write shows up
        /// only in the log.
        /// </summary>
        [System.Management.Instrumentation.ManagementQualifier("Description", Value = "Indicates if the audio control panel is available: True, False")]
        [ManagementProbe()]
        public bool AudioControlPanelStatus
        {
            get { return getAudioControlPanelStatus(); }
            set { State.logger.information("Enable audio control panel=" + value.ToString()); enableAudioControlPanel(value); }
        }

        /// <summary>
        /// The int is cast directly to and from OutputModeValues with no range check. A number that
        /// matches none of the five modes handled by setSoundMode is written to the registry as
        /// OutputModeValues.All.
        /// </summary>
        [System.Management.Instrumentation.ManagementQualifier("Description", Value = "Gets the current sound mode: Music, Voice, Movie")]
        [ManagementProbe()]
        public int SoundMode
        {
            get { return (int)getSoundMode(); }
            set { State.logger.information("Set sound mode=" + value.ToString()); setSoundMode((GlobalDefinitions.OutputModeValues)value); }
        }

        /// <summary>
        /// true maps to IbnrValues.AlwaysOn and false to AlwaysOff. As with the other setters, the
        /// result code is dropped.
        /// </summary>
        [System.Management.Instrumentation.ManagementQualifier("Description", Value = "Gets the speaker noise cancellation setting: True, False")]
        [ManagementProbe()]
        public bool SpeakerNoiseCancellation
        {
            get { return getSpeakerNoiseCancellation(); }
            set { State.logger.information("Set speaker noise cancellation=" + value.ToString()); setSpeakerNoiseCancellation(value); }
        }

        /// <summary>
        /// The int is cast to SspValues without validation. A value outside the six cases in
        /// setMicrophoneNoiseCancellation is written as SspValues.All.
        /// </summary>
        [System.Management.Instrumentation.ManagementQualifier("Description", Value = "Gets the microphone noise cancellation setting: OnlyMyVoice, Conference")]
        [ManagementProbe()]
        public int MicrophoneNoiseCancellation
        {
            get { return (int)getMicrophoneNoiseCancellation(); }
            set { State.logger.information("Set microphone noise cancellation=" + value.ToString()); setMicrophoneNoiseCancellation((GlobalDefinitions.SspValues)value); }
        }

        #endregion

        #region Instance Management Tasks

        /// <summary>
        /// Handles a Get request document and returns a DocumentDispositionCode as an int. A decode
        /// failure or a rollback request returns early with an empty xmlResponse. Otherwise each
        /// directive gets exactly one item, in request order.
        /// </summary>
        [ManagementTask()]
        public static int Get(string xmlDocument, out string xmlResponse)
        {
            State.logger.verbose("Received get: " + xmlDocument);

            DocumentParser parse = new DocumentParser();
            // When making third-party calls within a provider or when passing control internally, log input and output data; use default logging levels for all other processing (this is also true for the Put and Exec functions).
            State.logger.verbose("Received GET document: ", xmlDocument);

            List<SiamDirective> directives;
            bool isRollbackRequested = false;

            // The directive type argument tells the parser which directive kind to build for this
            // task. The cast to SiamGet below depends on it.
            DocumentDispositionCode code = parse.DecodeRequestDirectives(xmlDocument, out directives, out isRollbackRequested, SiamRequestDirectiveType.Get);
            if (code != DocumentDispositionCode.Success)
            {
                State.logger.verbose("getRequestDirective failed to process input");
                // no responses were generated
                xmlResponse = "";
                return (int)code;
            }

            // this is a get request, so we aren't supporting rollback
            if (isRollbackRequested)
            {
                // Get only reads values, so a rollback flag gets a document-level refusal and no
                // items.
                State.logger.verbose("Rollback not supported on a get operation");

                // no responses were generated
                xmlResponse = "";
                return (int)DocumentDispositionCode.RollbackNotSupported;
            }

            // The list must exist before items are added, because items are appended to it one by
            // one.
            SiamGetResponse getResponse = new SiamGetResponse() { responses = new List<SiamGetItemResponse>() };

            // Log the request directives being processed
            State.logger.verbose("Found {0} directives", directives.Count);

            // loop thru all the directives and get the data
            foreach (SiamDirective directive in directives)
            {
                // An unknown name does not stop the loop. evaluateGetOperation answers it with an
                // InvalidParameter item, and the remaining directives are still read.
                SiamGet getDirective = (SiamGet)directive;
                State.logger.verbose("Adding directive {0}", getDirective.Name);
                // when found, the value will be updated in the evaluate..() function
                getResponse.responses.Add(evaluateGetOperation(getDirective));
            }

            // we are done, return the value to the requestor
            return (int)getResponse.toXml(DocumentDispositionCode.Success, out xmlResponse);
        }

        /// <summary>
        /// Works like Get but writes values. It is also called from Exec for each "put" parameter
        /// of SetComponentManagedMode, so its return code decides that item's result there.
        /// </summary>
        [ManagementTask()]
        public static int Put(string xmlDocument, out string xmlResponse)
        {
            State.logger.verbose("Received put: " + xmlDocument);

            DocumentParser parse = new DocumentParser();

            List<SiamDirective> directives;
            bool isRollbackRequested = false;

            // A document that fails to decode returns the parser's code with an empty xmlResponse,
            // before any registry write.
            DocumentDispositionCode code = parse.DecodeRequestDirectives(xmlDocument, out directives, out isRollbackRequested, SiamRequestDirectiveType.Put);
            if (code != DocumentDispositionCode.Success)
            {
                State.logger.verbose("putRequestDirectives failed to process input");
                // no responses were generated
                xmlResponse = "";

                return (int)code;
            }

            // rollback is not supported on a put request
            if (isRollbackRequested)
            {
                State.logger.verbose("Rollback not supported");

                // no responses were generated
                xmlResponse = "";
                // This check runs before any directive is evaluated, so a rollback request changes
                // no setting.
                return (int)DocumentDispositionCode.RollbackNotSupported;
            }

            SiamPutResponse putResponse = new SiamPutResponse() { responses = new List<SiamPutItemResponse>() };

            foreach (SiamDirective directive in directives)
            {
                // The directives are applied in order, and each one writes to the registry on its
                // own. A failed item does not undo the items before it or skip the items after it.
                SiamPut putDirective = (SiamPut)directive;
                
                // toXml is later given Success whatever the item codes are, so per-item failures
                // appear only in each item's Code and Info.
                putResponse.responses.Add(evaluatePutOperation(putDirective));
            }

            // we are done, return the value to the requestor
            return (int)putResponse.toXml(DocumentDispositionCode.Success, out xmlResponse);
        }

        /// <summary>
        /// Handles an Exec request document. SetComponentManagedMode is handled here, with embedded
        /// Put documents, and every other method name goes to evaluateExecOperation. Unlike Get and
        /// Put, the method has one exit, so the trace-out log always records the final code.
        /// </summary>
        [ManagementTask()]
        public static int Exec(string xmlDocument, out string xmlResponse)
        {
            State.logger.tracein();
            DocumentParser parse = new DocumentParser();

            // iRet starts as Success and is replaced by the decode code, the rollback refusal or
            // the serialization result, whichever path is taken.
            int iRet = (int)DocumentDispositionCode.Success;
            List<SiamDirective> directives;
            bool isRollbackRequested = false;

            DocumentDispositionCode code = parse.DecodeRequestDirectives(xmlDocument, out directives, out isRollbackRequested, SiamRequestDirectiveType.Exec);
            if (code != DocumentDispositionCode.Success)
            {
                State.logger.verbose("DecodeRequestDirectives failed to process input. Response = {0}", code);
                // no responses were generated
                xmlResponse = "";
                iRet = (int)code;
            }
            else
            {
                // The response is built before the rollback check, but it is serialized only on
                // the non-rollback path.
                SiamExecResponse execResponse = new SiamExecResponse() { responses = new List<SiamExecResponseMethodItem>() };
                if (isRollbackRequested)
                {
                    State.logger.warning("Rollback not supported");
                    // no responses were generated
                    xmlResponse = "";
                    iRet = (int)DocumentDispositionCode.RollbackNotSupported;
                }
                else
                {
                    // Log the request directives being processed
                    State.logger.verbose("Found {0} directives", directives.Count);

                    foreach (SiamDirective directive in directives)
                    {
                        // loop thru all the directives and get the data
                        SiamExec exec = (SiamExec)directive;
                        // This comparison is case-sensitive, unlike the upper-cased switch in
                        // evaluateExecOperation. For example, "setcomponentmanagedmode" skips this
                        // branch and gets InvalidParameter from the default case there.
                        if (exec.Method.Equals("SetComponentManagedMode"))
                        {
                            // The managed-mode request is checked against the registered
                            // provider's correlation identifier. When it is refused, the item
                            // fails and no embedded Put document is run.
                            if (!State.managedMode.SetComponentManagedMode(exec, State.RegisteredProviderCorrelationIdentifier))
                            {
                                SiamExecResponseMethodItem bad = new SiamExecResponseMethodItem()
                                {
                                    Code = (int)ItemDispositionCode.InvalidParameter,
                                    Method = exec.Method,
                                    Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.InvalidParameter]
                                };
                                // Add the appropriate response
                                execResponse.responses.Add(bad);
                                // continue keeps a refused directive from also reaching
                                // evaluateExecOperation, so it produces one item, not two.
                                continue;
                            }
                            else
                            {
                                // Only parameters named exactly "put" (case-sensitive) are used.
                                // Each non-empty value is handled as a full Put document, so
                                // several such parameters are applied in order. A Put that fails
                                // fails the item, and the Put responses become its info.
                                ItemDispositionCode managedCode = ItemDispositionCode.Success;
                                // The Put responses are joined as raw text. If a "put" parameter
                                // returned an empty response, Info falls back to the text for
                                // managedCode.
                                string putResponses = "";
                                // Once managedCode becomes InvalidParameter it stays so, even if
                                // later Put documents succeed. For example, a failing first put
                                // and a succeeding second put still give the item
                                // InvalidParameter, and Info holds both responses.
                                foreach (SiamExecParameter parameter in exec.Parameters)
                                {
                                    if (parameter.Name.Equals("put"))
                                    {
                                        if (!string.IsNullOrEmpty(parameter.Value))
                                        {
                                            State.logger.verbose("SetComponentManagedMode(), parameter.Name = {0}", parameter.Name);
                                            State.logger.verbose("SetComponentManagedMode(), parameter.Value = {0}", parameter.Value);
                                            string strPUTXMLDoc = parameter.Value;
                                            State.logger.verbose("SetComponentManagedMode(), strPUTXMLDoc = {0}", strPUTXMLDoc);
                                            // The out argument reuses xmlResponse as scratch
                                            // space. The final toXml call on this path overwrites
                                            // it with the actual Exec reply.
                                            if (Put(strPUTXMLDoc, out xmlResponse) != (int)DocumentDispositionCode.Success)
                                                managedCode = ItemDispositionCode.InvalidParameter;
                                            putResponses += xmlResponse;
                                        }
                                        else
                                        {
                                            State.logger.verbose("SetComponentManagedMode(), parameter.Value is empty");
                                        }
                                    }
                                }
                                // An accepted SetComponentManagedMode gets exactly one item.
                                execResponse.responses.Add(new SiamExecResponseMethodItem()
                                {
                                    Code = (int)managedCode,
                                    Method = exec.Method,
                                    Info = putResponses == "" ? SiamDirective.ItemDispositionCodeDictionary[managedCode] : putResponses
                                });
                                // Skips the generic dispatch below, so an accepted
                                // SetComponentManagedMode is not also sent to
                                // evaluateExecOperation.
                                continue;
                            }
                        }

                        // Every other method name, including RestoreDefaults, is handled here, and
                        // each directive adds exactly one item.
                        State.logger.verbose("Adding directive {0}", exec.Method);
                        // when found, the value will be updated in the evaluate..() function
                        execResponse.responses.Add(evaluateExecOperation(exec));
                    }

                    // we are done, return the value to the requestor
                    iRet = (int)execResponse.toXml(DocumentDispositionCode.Success, out xmlResponse);
                }
            }
            State.logger.traceout("iRet = {0}", iRet);
            return iRet;
        }

        #endregion Instance Management Tasks

        #region Evaluation

        /// <summary>
        /// Maps an Exec method name to an action and wraps the action's code in one response item.
        /// The method name is echoed back exactly as it was sent.
        /// </summary>
        private static SiamExecResponseMethodItem evaluateExecOperation(SiamExec operation)
        {
            // Upper-casing makes the match case-insensitive, so "restoredefaults" and
            // "RestoreDefaults" both reach the first case.
            switch (operation.Method.ToUpper())
            {
                case "RESTOREDEFAULTS":
                    {
                        // The item's Code and Info come from restoreDefaults, so a registry
                        // failure is reported as InvalidParameter.
                        ItemDispositionCode code = restoreDefaults();
                        return new SiamExecResponseMethodItem()
                        {
                            Code = (int)code,
                            Method = operation.Method,
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                // Any method not listed, including a SetComponentManagedMode spelled with
                // different casing, is answered InvalidParameter without touching the registry.
                default:
                    {
                        return new SiamExecResponseMethodItem()
                        {
                            Code = (int)ItemDispositionCode.InvalidParameter,
                            Method = operation.Method,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.InvalidParameter]
                        };
                    }
            }
        }

        /// <summary>
        /// Builds one Get item for a setting name, matched without regard to case. The four audio
        /// settings are read from the registry at call time, and the identity names return
        /// constants. The request's original spelling is echoed in Name.
        /// </summary>
        private static SiamGetItemResponse evaluateGetOperation(SiamGet operation)
        {
            switch (operation.Name.ToUpper())
            {
                case "AUDIOCONTROLPANELSTATUS":
                    {
                        // give some feedback
                        ItemDispositionCode code = ItemDispositionCode.Success;
                        // bool.ToString yields "True" or "False". The Put path treats any value
                        // other than "false", in any case, as enabling.
                        return new SiamGetItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Value = getAudioControlPanelStatus().ToString(),
                            InterpretAs = "bool",
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                case "SOUNDMODE":
                    {
                        // give some feedback
                        ItemDispositionCode code = ItemDispositionCode.Success;
                        // The enum's ToString yields its member name, such as "Music". The Put
                        // path accepts those names case-insensitively, so a value read here can be
                        // written back as it is.
                        return new SiamGetItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Value = getSoundMode().ToString(),
                            InterpretAs = "string",
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                case "SPEAKERNOISECANCELLATION":
                    {
                        // give some feedback
                        ItemDispositionCode code = ItemDispositionCode.Success;
                        // Success is reported even when the registry read failed, because
                        // getSpeakerNoiseCancellation catches the error and returns its fallback
                        // value.
                        return new SiamGetItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Value = getSpeakerNoiseCancellation().ToString(),
                            InterpretAs = "bool",
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                case "MICROPHONENOISECANCELLATION":
                    {
                        // give some feedback
                        ItemDispositionCode code = ItemDispositionCode.Success;
                        // The SspValues member name is returned, for example "OnlyMyVoice". The
                        // Put path accepts the six names it maps in lower case.
                        return new SiamGetItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Value = getMicrophoneNoiseCancellation().ToString(),
                            InterpretAs = "string",
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                case "PUBLISHER":
                    {
                        // give some feedback
                        ItemDispositionCode code = ItemDispositionCode.Success;
                        // The identity items below set no InterpretAs, unlike the four audio
                        // settings above.
                        return new SiamGetItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Value = publisher,
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                case "ID":
                    {
                        // give some feedback
                        ItemDispositionCode code = ItemDispositionCode.Success;
                        return new SiamGetItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Value = correlationId,
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                case "DESCRIPTION":
                    {
                        // give some feedback
                        ItemDispositionCode code = ItemDispositionCode.Success;
                        return new SiamGetItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Value = name,
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                case "VERSION":
                    {
                        // give some feedback
                        ItemDispositionCode code = ItemDispositionCode.Success;
                        return new SiamGetItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Value = version,
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                // An unknown name still yields an item, with an empty Value, so the response keeps
                // one item per requested directive.
                default:
                    {
                        ItemDispositionCode code = ItemDispositionCode.InvalidParameter;
                        return new SiamGetItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Value = "",
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
            }
        }

        /// <summary>
        /// Applies one Put directive by name, matched without regard to case, and returns an item
        /// whose Code comes from the setter that ran. Names that are only readable, such as
        /// VERSION, fall to the default case and are answered InvalidParameter.
        /// </summary>
        private static SiamPutItemResponse evaluatePutOperation(SiamPut operation)
        {
            switch (operation.Name.ToUpper())
            {
                case "AUDIOCONTROLPANELSTATUS":
                    {
                        // Only "false", in any case, disables. Any other text, such as "0", "no"
                        // or "off", enables the control panel.
                        ItemDispositionCode code = enableAudioControlPanel(operation.Value.ToLower() != "false");
                        return new SiamPutItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                case "SOUNDMODE":
                    {
                        // The text is matched without regard to case. An unrecognised value
                        // writes nothing and is answered InvalidParameter.
                        GlobalDefinitions.OutputModeValues mode = GlobalDefinitions.OutputModeValues.Bypass;
                        // The sound-mode names are matched after lower-casing. For example,
                        // "MOVIE" selects OutputModeValues.Movie, while "2" falls to the default
                        // case.
                        switch (operation.Value.ToLower())
                        {
                            case "bypass": mode = GlobalDefinitions.OutputModeValues.Bypass; break;
                            case "music": mode = GlobalDefinitions.OutputModeValues.Music; break;
                            case "voice": mode = GlobalDefinitions.OutputModeValues.Voice; break;
                            case "movie": mode = GlobalDefinitions.OutputModeValues.Movie; break;
                            case "game": mode = GlobalDefinitions.OutputModeValues.Game; break;
                            // Returning here skips setSoundMode entirely, so WriteDefaultValues
                            // does not run and no registry value changes.
                            default: return new SiamPutItemResponse() { Code = (int)ItemDispositionCode.InvalidParameter, Name = operation.Name, Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.InvalidParameter] };
                        }

                        // The item carries setSoundMode's code, so a failed write is answered
                        // InvalidParameter.
                        ItemDispositionCode code = setSoundMode(mode);
                        return new SiamPutItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                case "SPEAKERNOISECANCELLATION":
                    {
                        // This uses the same rule as the control panel: any value other than
                        // "false" turns speaker noise cancellation on.
                        ItemDispositionCode code = setSpeakerNoiseCancellation(operation.Value.ToLower() != "false");
                        return new SiamPutItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                case "MICROPHONENOISECANCELLATION":
                    {
                        // As with the sound mode, an unrecognised value writes nothing and is
                        // answered InvalidParameter.
                        GlobalDefinitions.SspValues mode = GlobalDefinitions.SspValues.ASR;
                        // Bypass, ASR, MultiAngle and VoiceRecog are accepted here as well as the
                        // two names in the WMI property description.
                        switch (operation.Value.ToLower())
                        {
                            case "onlymyvoice": mode = GlobalDefinitions.SspValues.OnlyMyVoice; break;
                            case "conference": mode = GlobalDefinitions.SspValues.Conference; break;
                            case "bypass": mode = GlobalDefinitions.SspValues.Bypass; break;
                            case "asr": mode = GlobalDefinitions.SspValues.ASR; break;
                            case "multiangle": mode = GlobalDefinitions.SspValues.MultiAngle; break;
                            case "voicerecog": mode = GlobalDefinitions.SspValues.VoiceRecog; break;
                            // Nothing is written for an unmatched value, so the existing
                            // microphone mode stays as it was.
                            default: return new SiamPutItemResponse() { Code = (int)ItemDispositionCode.InvalidParameter, Name = operation.Name, Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.InvalidParameter] };
                        }

                        // The setter's code becomes the item's, as for the sound mode.
                        ItemDispositionCode code = setMicrophoneNoiseCancellation(mode);
                        return new SiamPutItemResponse()
                        {
                            Code = (int)code,
                            Name = operation.Name,
                            Info = SiamDirective.ItemDispositionCodeDictionary[code]
                        };
                    }
                default:
                    {
                        // No registry access happens here, so an unknown name is harmless to the
                        // other directives in the same document.
                        return new SiamPutItemResponse()
                        {
                            Code = (int)ItemDispositionCode.InvalidParameter,
                            Name = operation.Name,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.InvalidParameter]
                        };
                    }
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Reads the ControlPanelStatus value through RegistryUtils.Read, passing Disabled in by
        /// ref. Only the Enabled value reads as true.
        /// </summary>
        static bool getAudioControlPanelStatus()
        {
            try
            {
                GlobalDefinitions.MgmtValues value = GlobalDefinitions.MgmtValues.Disabled;
                RegistryUtils.Read<GlobalDefinitions.MgmtValues>(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "ControlPanelStatus", ref value);
                return value == GlobalDefinitions.MgmtValues.Enabled;
            }
            catch (Exception ex)
            {
                State.logger.verbose("getAudioControlPanelStatus error: " + ex.Message);
                // A read that throws is logged and reported as true, and the Get item built from
                // it still says Success.
                return true;
            }
        }

        /// <summary>
        /// Reads ModeStatus, which setSoundMode writes after each successful command. The value is
        /// returned as an OutputModeValues member.
        /// </summary>
        static GlobalDefinitions.OutputModeValues getSoundMode()
        {
            try
            {
                GlobalDefinitions.OutputModeValues value = GlobalDefinitions.OutputModeValues.Bypass;
                RegistryUtils.Read<GlobalDefinitions.OutputModeValues>(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "ModeStatus", ref value);
                return value;
            }
            catch (Exception ex)
            {
                State.logger.verbose("getSoundMode error: " + ex.Message);
                // A failed read is reported as Bypass, the same value used as the starting value
                // for the ref read.
                return GlobalDefinitions.OutputModeValues.Bypass;
            }
        }

        /// <summary>
        /// Reads IbnrStatus. Only AlwaysOn maps to true, so any other stored member reads as false.
        /// </summary>
        static bool getSpeakerNoiseCancellation()
        {
            try
            {
                GlobalDefinitions.IbnrValues value = GlobalDefinitions.IbnrValues.AlwaysOff;
                RegistryUtils.Read<GlobalDefinitions.IbnrValues>(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "IbnrStatus", ref value);
                return value == GlobalDefinitions.IbnrValues.AlwaysOn;
            }
            catch (Exception ex)
            {
                State.logger.verbose("getSpeakerNoiseCancellation error: " + ex.Message);
                // A read that throws is reported as true, the same fallback used for the control
                // panel status.
                return true;
            }
        }

        /// <summary>
        /// Reads SspStatus as an SspValues member, with Bypass as the starting value for the ref
        /// read.
        /// </summary>
        static GlobalDefinitions.SspValues getMicrophoneNoiseCancellation()
        {
            try
            {
                GlobalDefinitions.SspValues value = GlobalDefinitions.SspValues.Bypass;
                RegistryUtils.Read<GlobalDefinitions.SspValues>(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "SspStatus", ref value);
                return value;
            }
            catch (Exception ex)
            {
                State.logger.verbose("getMicrophoneNoiseCancellation error: " + ex.Message);
                // Errors are logged only at verbose level and turned into Bypass, so a caller
                // cannot tell a failed read from a stored Bypass.
                return GlobalDefinitions.SspValues.Bypass;
            }
        }

        /// <summary>
        /// Requests a restore of defaults through registry commands. Unlike the other writers, it
        /// updates no status value, so the Get readers keep showing the old status values.
        /// </summary>
        static ItemDispositionCode restoreDefaults()
        {
            try
            {
                // The reset must come first, because it also writes Mgmt-RestoreDefaults. Writing
                // the command before the reset would let the reset overwrite it with NoChange.
                WriteDefaultValues();

                // invoke the restore defaults method
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-RestoreDefaults", 1);

                // set the command flow
                int cmdFlow = 1;
                // This path signals through Mgmt-SmartAudio, as the control panel path does, while
                // the sound and noise setters use Mgmt-Flow.
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-SmartAudio", cmdFlow);
                State.logger.information("Restore Defaults");
                return ItemDispositionCode.Success;
            }
            catch (Exception ex)
            {
                State.logger.verbose("restoreDefaults error: " + ex.Message);
                // Any exception from the reset or the writes is answered InvalidParameter, so a
                // registry failure cannot be told apart from a bad argument.
                return ItemDispositionCode.InvalidParameter;
            }
        }

        /// <summary>
        /// Writes the control panel command as Enabled or Disabled, raises Mgmt-SmartAudio, and
        /// then records the same value in ControlPanelStatus for getAudioControlPanelStatus to read
        /// back.
        /// </summary>
        static ItemDispositionCode enableAudioControlPanel(bool enable)
        {
            try
            {
                // This clears every Mgmt-* command to NoChange, so only the control panel command
                // written next carries a change.
                WriteDefaultValues();

                // set the ditto status
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-CpAccess", !enable ? (int)GlobalDefinitions.MgmtValues.Disabled : (int)GlobalDefinitions.MgmtValues.Enabled);

                // set the command flow
                int cmdFlow = 1;
                // The flag is written after the command value, so the command is already in place
                // when the flag is set.
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-SmartAudio", cmdFlow);

                // update the status value if it has changed
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "ControlPanelStatus", !enable ? (int)GlobalDefinitions.MgmtValues.Disabled : (int)GlobalDefinitions.MgmtValues.Enabled);
                // The log line is written only when every registry write succeeded, because an
                // exception jumps to the catch first.
                State.logger.information("Enable Audio Control Panel=" + (enable ? "ON" : "OFF"));
                return ItemDispositionCode.Success;
            }
            catch (Exception ex)
            {
                State.logger.verbose("enableAudioControlPanel error: " + ex.Message);
                return ItemDispositionCode.InvalidParameter;
            }
        }

        /// <summary>
        /// Writes the chosen mode to Mgmt-SoundMode, sets Mgmt-Flow to 1, and mirrors the mode into
        /// ModeStatus. If any write throws, the method returns InvalidParameter and the writes
        /// before it stay in place.
        /// </summary>
        static ItemDispositionCode setSoundMode(GlobalDefinitions.OutputModeValues mode)
        {
            try
            {
                WriteDefaultValues();

                // All is the fallback for a mode none of the five cases matches, which can happen
                // through the unvalidated WMI SoundMode setter.
                int outputMode = (int)GlobalDefinitions.OutputModeValues.All;
                switch (mode)
                {
                    case GlobalDefinitions.OutputModeValues.Bypass: outputMode = (int)GlobalDefinitions.OutputModeValues.Bypass; break;
                    case GlobalDefinitions.OutputModeValues.Music: outputMode = (int)GlobalDefinitions.OutputModeValues.Music; break;
                    case GlobalDefinitions.OutputModeValues.Voice: outputMode = (int)GlobalDefinitions.OutputModeValues.Voice; break;
                    case GlobalDefinitions.OutputModeValues.Movie: outputMode = (int)GlobalDefinitions.OutputModeValues.Movie; break;
                    case GlobalDefinitions.OutputModeValues.Game: outputMode = (int)GlobalDefinitions.OutputModeValues.Game; break;
                }

                // set the command flow
                int cmdFlow = 1;
                // The command value goes in before Mgmt-Flow, and ModeStatus is written last, so
                // ModeStatus changes only after the command and flag have been written.
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-SoundMode", outputMode);
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-Flow", cmdFlow);
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "ModeStatus", outputMode);
                State.logger.information("Set Sound Mode=" + mode);
                return ItemDispositionCode.Success;
            }
            catch (Exception ex)
            {
                State.logger.verbose("SetSoundMode error: " + ex.Message);
                // A partial failure can leave the command written but ModeStatus unchanged, so
                // getSoundMode would still return the earlier mode.
                return ItemDispositionCode.InvalidParameter;
            }
        }

        /// <summary>
        /// Same sequence as setSoundMode, using Mgmt-Ibnr and IbnrStatus. The bool maps to
        /// IbnrValues.AlwaysOn when true and AlwaysOff when false.
        /// </summary>
        static ItemDispositionCode setSpeakerNoiseCancellation(bool enable)
        {
            try
            {
                WriteDefaultValues();

                // set the setting
                int noiseCancel = !enable ? (int)GlobalDefinitions.IbnrValues.AlwaysOff : (int)GlobalDefinitions.IbnrValues.AlwaysOn;
                // The same int goes to both the command value and IbnrStatus, so
                // getSpeakerNoiseCancellation reads back what was requested.
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-Ibnr", noiseCancel);

                // set the command flow
                int cmdFlow = 1;
                // Mgmt-Flow is shared with the sound and microphone setters. WriteDefaultValues
                // clears it to NoChange before each of them sets it to 1 again.
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-Flow", cmdFlow);

                // update the status value if it has changed
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "IbnrStatus", noiseCancel);
                // ON and OFF in the log follow the bool argument, not the stored enum value.
                State.logger.information("Set Speaker Noise Cancellation=" + (enable ? "ON" : "OFF"));
                return ItemDispositionCode.Success;
            }
            catch (Exception ex)
            {
                State.logger.verbose("setSpeakerNoiseCancellation error: " + ex.Message);
                return ItemDispositionCode.InvalidParameter;
            }
        }

        /// <summary>
        /// Writes the microphone mode to Mgmt-MicMode, raises Mgmt-Flow, and mirrors the mode into
        /// SspStatus for getMicrophoneNoiseCancellation.
        /// </summary>
        static ItemDispositionCode setMicrophoneNoiseCancellation(GlobalDefinitions.SspValues mode)
        {
            try
            {
                WriteDefaultValues();

                // Each case maps a member to its own int. All stays only for a mode outside the
                // six cases, which can come from the WMI MicrophoneNoiseCancellation setter.
                int sspMode = (int)GlobalDefinitions.SspValues.All;
                switch (mode)
                {
                    case GlobalDefinitions.SspValues.Bypass: sspMode = (int)GlobalDefinitions.SspValues.Bypass; break;
                    case GlobalDefinitions.SspValues.OnlyMyVoice: sspMode = (int)GlobalDefinitions.SspValues.OnlyMyVoice; break;
                    case GlobalDefinitions.SspValues.Conference: sspMode = (int)GlobalDefinitions.SspValues.Conference; break;
                    case GlobalDefinitions.SspValues.ASR: sspMode = (int)GlobalDefinitions.SspValues.ASR; break;
                    case GlobalDefinitions.SspValues.MultiAngle: sspMode = (int)GlobalDefinitions.SspValues.MultiAngle; break;
                    case GlobalDefinitions.SspValues.VoiceRecog: sspMode = (int)GlobalDefinitions.SspValues.VoiceRecog; break;
                }

                // set the command flow
                int cmdFlow = 1;
                // The order is command, then flag, then status, the same as the other setters.
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-MicMode", sspMode);
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-Flow", cmdFlow);

                // update the status value if it has changed
                RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "SspStatus", sspMode);
                State.logger.information("Set Microphone Noise Cancellation=" + mode);
                return ItemDispositionCode.Success;
            }
            catch (Exception ex)
            {
                State.logger.verbose("setMicrophoneNoiseCancellation error: " + ex.Message);
                return ItemDispositionCode.InvalidParameter;
            }
        }

        /// <summary>
        /// Writes DmtValues.NoChange to all seven Mgmt-* command values. Every writer calls it
        /// first and then overwrites only its own command, so commands left from an earlier call
        /// are not applied again.
        /// </summary>
        static void WriteDefaultValues()
        {
            // NoChange is written as an int, like every other value these helpers write.
            int dmt = (int)GlobalDefinitions.DmtValues.NoChange;

            // we don't want to change the values - which is different than NoPreference (See EM spec)
            RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-CpAccess", dmt);
            // There is no try block here, so a failed write propagates to the calling writer,
            // whose catch turns it into InvalidParameter before that writer's own command is
            // written.
            RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-RestoreDefaults", dmt);
            RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-SoundMode", dmt);
            RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-MicMode", dmt);
            RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-Ibnr", dmt);
            RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-SmartAudio", dmt);
            RegistryUtils.Write(RegistryHive.LocalMachine, GlobalDefinitions.AppSyncKey, "Mgmt-Flow", dmt);
        }
        #endregion

    }
}
