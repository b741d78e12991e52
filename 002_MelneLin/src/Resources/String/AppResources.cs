namespace MelneLin.Resources.String {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResources {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("MelneLin.Resources.String.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string a_checksum {
            get {
                return ResourceManager.GetString("a_checksum", resourceCulture);
            }
        }
        
        public static string a0_direction {
            get {
                return ResourceManager.GetString("a0_direction", resourceCulture);
            }
        }
        
        public static string a0_direction_validation {
            get {
                return ResourceManager.GetString("a0_direction_validation", resourceCulture);
            }
        }
        
        public static string abandon {
            get {
                return ResourceManager.GetString("abandon", resourceCulture);
            }
        }
        
        public static string about {
            get {
                return ResourceManager.GetString("about", resourceCulture);
            }
        }
        
        public static string about_digitilt_system {
            get {
                return ResourceManager.GetString("about_digitilt_system", resourceCulture);
            }
        }
        
        public static string add_inclinometer {
            get {
                return ResourceManager.GetString("add_inclinometer", resourceCulture);
            }
        }
        
        public static string add_user {
            get {
                return ResourceManager.GetString("add_user", resourceCulture);
            }
        }
        
        public static string app_name {
            get {
                return ResourceManager.GetString("app_name", resourceCulture);
            }
        }
        
        public static string app_permissions {
            get {
                return ResourceManager.GetString("app_permissions", resourceCulture);
            }
        }
        
        public static string app_title {
            get {
                return ResourceManager.GetString("app_title", resourceCulture);
            }
        }
        
        public static string are_you_sure {
            get {
                return ResourceManager.GetString("are_you_sure", resourceCulture);
            }
        }
        
        public static string Available_Devices {
            get {
                return ResourceManager.GetString("Available_Devices", resourceCulture);
            }
        }
        
        public static string b_checksum {
            get {
                return ResourceManager.GetString("b_checksum", resourceCulture);
            }
        }
        
        public static string backing_out {
            get {
                return ResourceManager.GetString("backing_out", resourceCulture);
            }
        }
        
        public static string battery {
            get {
                return ResourceManager.GetString("battery", resourceCulture);
            }
        }
        
        public static string Bluetooth {
            get {
                return ResourceManager.GetString("Bluetooth", resourceCulture);
            }
        }
        
        public static string Bluetooth_comms_timed_out {
            get {
                return ResourceManager.GetString("Bluetooth_comms_timed_out", resourceCulture);
            }
        }
        
        public static string bluetooth_connection {
            get {
                return ResourceManager.GetString("bluetooth_connection", resourceCulture);
            }
        }
        
        public static string bluetooth_disconnect {
            get {
                return ResourceManager.GetString("bluetooth_disconnect", resourceCulture);
            }
        }
        
        public static string bluetooth_id {
            get {
                return ResourceManager.GetString("bluetooth_id", resourceCulture);
            }
        }
        
        public static string Bluetooth_not_initialised {
            get {
                return ResourceManager.GetString("Bluetooth_not_initialised", resourceCulture);
            }
        }
        
        public static string bluetooth_on_warning {
            get {
                return ResourceManager.GetString("bluetooth_on_warning", resourceCulture);
            }
        }
        
        public static string BluetoothAborted {
            get {
                return ResourceManager.GetString("BluetoothAborted", resourceCulture);
            }
        }
        
        public static string BluetoothPrompt {
            get {
                return ResourceManager.GetString("BluetoothPrompt", resourceCulture);
            }
        }
        
        public static string bookmark {
            get {
                return ResourceManager.GetString("bookmark", resourceCulture);
            }
        }
        
        public static string bottom_depth {
            get {
                return ResourceManager.GetString("bottom_depth", resourceCulture);
            }
        }
        
        public static string bottom_depth_invalid {
            get {
                return ResourceManager.GetString("bottom_depth_invalid", resourceCulture);
            }
        }
        
        public static string c {
            get {
                return ResourceManager.GetString("c", resourceCulture);
            }
        }
        
        public static string calibration_date {
            get {
                return ResourceManager.GetString("calibration_date", resourceCulture);
            }
        }
        
        public static string cancel {
            get {
                return ResourceManager.GetString("cancel", resourceCulture);
            }
        }
        
        public static string change_from_initial {
            get {
                return ResourceManager.GetString("change_from_initial", resourceCulture);
            }
        }
        
        public static string change_from_last {
            get {
                return ResourceManager.GetString("change_from_last", resourceCulture);
            }
        }
        
        public static string checksum {
            get {
                return ResourceManager.GetString("checksum", resourceCulture);
            }
        }
        
        public static string checksums {
            get {
                return ResourceManager.GetString("checksums", resourceCulture);
            }
        }
        
        public static string chime_default {
            get {
                return ResourceManager.GetString("chime_default", resourceCulture);
            }
        }
        
        public static string choose_unit {
            get {
                return ResourceManager.GetString("choose_unit", resourceCulture);
            }
        }
        
        public static string choose_user {
            get {
                return ResourceManager.GetString("choose_user", resourceCulture);
            }
        }
        
        public static string communication_error {
            get {
                return ResourceManager.GetString("communication_error", resourceCulture);
            }
        }
        
        public static string complete_a_survey {
            get {
                return ResourceManager.GetString("complete_a_survey", resourceCulture);
            }
        }
        
        public static string complete_another_survey {
            get {
                return ResourceManager.GetString("complete_another_survey", resourceCulture);
            }
        }
        
        public static string complete_one_survey {
            get {
                return ResourceManager.GetString("complete_one_survey", resourceCulture);
            }
        }
        
        public static string configure_one_email {
            get {
                return ResourceManager.GetString("configure_one_email", resourceCulture);
            }
        }
        
        public static string connect_internet {
            get {
                return ResourceManager.GetString("connect_internet", resourceCulture);
            }
        }
        
        public static string Connected_to {
            get {
                return ResourceManager.GetString("Connected to", resourceCulture);
            }
        }
        
        public static string connecting {
            get {
                return ResourceManager.GetString("connecting", resourceCulture);
            }
        }
        
        public static string Connecting_to {
            get {
                return ResourceManager.GetString("Connecting_to", resourceCulture);
            }
        }
        
        public static string Connection_attempt_failed {
            get {
                return ResourceManager.GetString("Connection_attempt_failed", resourceCulture);
            }
        }
        
        public static string Connection_failed {
            get {
                return ResourceManager.GetString("Connection failed", resourceCulture);
            }
        }
        
        public static string connection_success {
            get {
                return ResourceManager.GetString("connection_success", resourceCulture);
            }
        }
        
        public static string continue_string {
            get {
                return ResourceManager.GetString("continue_string", resourceCulture);
            }
        }
        
        public static string correct {
            get {
                return ResourceManager.GetString("correct", resourceCulture);
            }
        }
        
        public static string corrected {
            get {
                return ResourceManager.GetString("corrected", resourceCulture);
            }
        }
        
        public static string corrected_0 {
            get {
                return ResourceManager.GetString("corrected_0", resourceCulture);
            }
        }
        
        public static string corrected_180 {
            get {
                return ResourceManager.GetString("corrected_180", resourceCulture);
            }
        }
        
        public static string correction {
            get {
                return ResourceManager.GetString("correction", resourceCulture);
            }
        }
        
        public static string crc_mismatch {
            get {
                return ResourceManager.GetString("crc_mismatch", resourceCulture);
            }
        }
        
        public static string current {
            get {
                return ResourceManager.GetString("current", resourceCulture);
            }
        }
        
        public static string current_initial {
            get {
                return ResourceManager.GetString("current_initial", resourceCulture);
            }
        }
        
        public static string current_last {
            get {
                return ResourceManager.GetString("current_last", resourceCulture);
            }
        }
        
        public static string current_survey {
            get {
                return ResourceManager.GetString("current_survey", resourceCulture);
            }
        }
        
        public static string custom_sound_1 {
            get {
                return ResourceManager.GetString("custom_sound_1", resourceCulture);
            }
        }
        
        public static string custom_sound_2 {
            get {
                return ResourceManager.GetString("custom_sound_2", resourceCulture);
            }
        }
        
        public static string custom_sound_3 {
            get {
                return ResourceManager.GetString("custom_sound_3", resourceCulture);
            }
        }
        
        public static string dark {
            get {
                return ResourceManager.GetString("dark", resourceCulture);
            }
        }
        
        public static string dark_theme {
            get {
                return ResourceManager.GetString("dark_theme", resourceCulture);
            }
        }
        
        public static string data_updated {
            get {
                return ResourceManager.GetString("data_updated", resourceCulture);
            }
        }
        
        public static string delete {
            get {
                return ResourceManager.GetString("delete", resourceCulture);
            }
        }
        
        public static string delete_no_file {
            get {
                return ResourceManager.GetString("delete_no_file", resourceCulture);
            }
        }
        
        public static string depth {
            get {
                return ResourceManager.GetString("depth", resourceCulture);
            }
        }
        
        public static string depth_unit {
            get {
                return ResourceManager.GetString("depth_unit", resourceCulture);
            }
        }
        
        public static string description {
            get {
                return ResourceManager.GetString("description", resourceCulture);
            }
        }
        
        public static string Device_Not_Connected {
            get {
                return ResourceManager.GetString("Device_Not_Connected", resourceCulture);
            }
        }
        
        public static string digi_english {
            get {
                return ResourceManager.GetString("digi_english", resourceCulture);
            }
        }
        
        public static string digi_metric {
            get {
                return ResourceManager.GetString("digi_metric", resourceCulture);
            }
        }
        
        public static string digi_native {
            get {
                return ResourceManager.GetString("digi_native", resourceCulture);
            }
        }
        
        public static string dings {
            get {
                return ResourceManager.GetString("dings", resourceCulture);
            }
        }
        
        public static string Disconecting {
            get {
                return ResourceManager.GetString("Disconecting", resourceCulture);
            }
        }
        
        public static string disconnected {
            get {
                return ResourceManager.GetString("disconnected", resourceCulture);
            }
        }
        
        public static string display_unit {
            get {
                return ResourceManager.GetString("display_unit", resourceCulture);
            }
        }
        
        public static string done {
            get {
                return ResourceManager.GetString("done", resourceCulture);
            }
        }
        
        public static string duplicate_file_message {
            get {
                return ResourceManager.GetString("duplicate_file_message", resourceCulture);
            }
        }
        
        public static string duplicate_file_name {
            get {
                return ResourceManager.GetString("duplicate_file_name", resourceCulture);
            }
        }
        
        public static string edit {
            get {
                return ResourceManager.GetString("edit", resourceCulture);
            }
        }
        
        public static string edit_inclinometer {
            get {
                return ResourceManager.GetString("edit_inclinometer", resourceCulture);
            }
        }
        
        public static string email {
            get {
                return ResourceManager.GetString("email", resourceCulture);
            }
        }
        
        public static string email_addresses {
            get {
                return ResourceManager.GetString("email_addresses", resourceCulture);
            }
        }
        
        public static string email_label {
            get {
                return ResourceManager.GetString("email_label", resourceCulture);
            }
        }
        
        public static string email_save_failed {
            get {
                return ResourceManager.GetString("email_save_failed", resourceCulture);
            }
        }
        
        public static string email_validation {
            get {
                return ResourceManager.GetString("email_validation", resourceCulture);
            }
        }
        
        public static string empty_outbox {
            get {
                return ResourceManager.GetString("empty_outbox", resourceCulture);
            }
        }
        
        public static string end_0_pass {
            get {
                return ResourceManager.GetString("end_0_pass", resourceCulture);
            }
        }
        
        public static string end_180_pass {
            get {
                return ResourceManager.GetString("end_180_pass", resourceCulture);
            }
        }
        
        public static string end_corrected_mode {
            get {
                return ResourceManager.GetString("end_corrected_mode", resourceCulture);
            }
        }
        
        public static string english {
            get {
                return ResourceManager.GetString("english", resourceCulture);
            }
        }
        
        public static string error {
            get {
                return ResourceManager.GetString("error", resourceCulture);
            }
        }
        
        public static string establish_connection {
            get {
                return ResourceManager.GetString("establish_connection", resourceCulture);
            }
        }
        
        public static string existing_inclinometer {
            get {
                return ResourceManager.GetString("existing_inclinometer", resourceCulture);
            }
        }
        
        public static string exit {
            get {
                return ResourceManager.GetString("exit", resourceCulture);
            }
        }
        
        public static string external_storage_permission {
            get {
                return ResourceManager.GetString("external_storage_permission", resourceCulture);
            }
        }
        
        public static string Failed_to_communicate {
            get {
                return ResourceManager.GetString("Failed to communicate", resourceCulture);
            }
        }
        
        public static string feet {
            get {
                return ResourceManager.GetString("feet", resourceCulture);
            }
        }
        
        public static string file_synced {
            get {
                return ResourceManager.GetString("file_synced", resourceCulture);
            }
        }
        
        public static string first {
            get {
                return ResourceManager.GetString("first", resourceCulture);
            }
        }
        
        public static string foghorn {
            get {
                return ResourceManager.GetString("foghorn", resourceCulture);
            }
        }
        
        public static string gauge_length {
            get {
                return ResourceManager.GetString("gauge_length", resourceCulture);
            }
        }
        
        public static string grant_permission {
            get {
                return ResourceManager.GetString("grant_permission", resourceCulture);
            }
        }
        
        public static string hands_free {
            get {
                return ResourceManager.GetString("hands_free", resourceCulture);
            }
        }
        
        public static string inch {
            get {
                return ResourceManager.GetString("inch", resourceCulture);
            }
        }
        
        public static string inches {
            get {
                return ResourceManager.GetString("inches", resourceCulture);
            }
        }
        
        public static string inclinometer {
            get {
                return ResourceManager.GetString("inclinometer", resourceCulture);
            }
        }
        
        public static string inclinometer_already_exists {
            get {
                return ResourceManager.GetString("inclinometer_already_exists", resourceCulture);
            }
        }
        
        public static string inclinometer_data {
            get {
                return ResourceManager.GetString("inclinometer_data", resourceCulture);
            }
        }
        
        public static string inclinometer_list {
            get {
                return ResourceManager.GetString("inclinometer_list", resourceCulture);
            }
        }
        
        public static string initial {
            get {
                return ResourceManager.GetString("initial", resourceCulture);
            }
        }
        
        public static string initial_initial {
            get {
                return ResourceManager.GetString("initial_initial", resourceCulture);
            }
        }
        
        public static string interval {
            get {
                return ResourceManager.GetString("interval", resourceCulture);
            }
        }
        
        public static string Interval_validation {
            get {
                return ResourceManager.GetString("Interval_validation", resourceCulture);
            }
        }
        
        public static string interval_validation_eng {
            get {
                return ResourceManager.GetString("interval_validation_eng", resourceCulture);
            }
        }
        
        public static string interval_validation_whole_number {
            get {
                return ResourceManager.GetString("interval_validation_whole_number", resourceCulture);
            }
        }
        
        public static string IntervalValidation {
            get {
                return ResourceManager.GetString("IntervalValidation", resourceCulture);
            }
        }
        
        public static string Invalid_depth {
            get {
                return ResourceManager.GetString("Invalid_depth", resourceCulture);
            }
        }
        
        public static string invalid_inclinometer {
            get {
                return ResourceManager.GetString("invalid_inclinometer", resourceCulture);
            }
        }
        
        public static string invalid_name {
            get {
                return ResourceManager.GetString("invalid_name", resourceCulture);
            }
        }
        
        public static string invalid_qr_code {
            get {
                return ResourceManager.GetString("invalid_qr_code", resourceCulture);
            }
        }
        
        public static string last {
            get {
                return ResourceManager.GetString("last", resourceCulture);
            }
        }
        
        public static string last_initial {
            get {
                return ResourceManager.GetString("last_initial", resourceCulture);
            }
        }
        
        public static string last_last {
            get {
                return ResourceManager.GetString("last_last", resourceCulture);
            }
        }
        
        public static string light {
            get {
                return ResourceManager.GetString("light", resourceCulture);
            }
        }
        
        public static string light_theme {
            get {
                return ResourceManager.GetString("light_theme", resourceCulture);
            }
        }
        
        public static string list {
            get {
                return ResourceManager.GetString("list", resourceCulture);
            }
        }
        
        public static string location_permission {
            get {
                return ResourceManager.GetString("location_permission", resourceCulture);
            }
        }
        
        public static string logo {
            get {
                return ResourceManager.GetString("logo", resourceCulture);
            }
        }
        
        public static string meters {
            get {
                return ResourceManager.GetString("meters", resourceCulture);
            }
        }
        
        public static string metric {
            get {
                return ResourceManager.GetString("metric", resourceCulture);
            }
        }
        
        public static string millimeters {
            get {
                return ResourceManager.GetString("millimeters", resourceCulture);
            }
        }
        
        public static string mm {
            get {
                return ResourceManager.GetString("mm", resourceCulture);
            }
        }
        
        public static string motion {
            get {
                return ResourceManager.GetString("motion", resourceCulture);
            }
        }
        
        public static string motion_count {
            get {
                return ResourceManager.GetString("motion_count", resourceCulture);
            }
        }
        
        public static string motion_limit {
            get {
                return ResourceManager.GetString("motion_limit", resourceCulture);
            }
        }
        
        public static string name {
            get {
                return ResourceManager.GetString("name", resourceCulture);
            }
        }
        
        public static string name_validation {
            get {
                return ResourceManager.GetString("name_validation", resourceCulture);
            }
        }
        
        public static string network_unavailable {
            get {
                return ResourceManager.GetString("network_unavailable", resourceCulture);
            }
        }
        
        public static string new_label {
            get {
                return ResourceManager.GetString("new_label", resourceCulture);
            }
        }
        
        public static string no_email_addresses {
            get {
                return ResourceManager.GetString("no_email_addresses", resourceCulture);
            }
        }
        
        public static string No_paired_devices {
            get {
                return ResourceManager.GetString("No_paired_devices", resourceCulture);
            }
        }
        
        public static string no_readings {
            get {
                return ResourceManager.GetString("no_readings", resourceCulture);
            }
        }
        
        public static string no_surveys {
            get {
                return ResourceManager.GetString("no_surveys", resourceCulture);
            }
        }
        
        public static string not_connected {
            get {
                return ResourceManager.GetString("not_connected", resourceCulture);
            }
        }
        
        public static string not_enough_readings {
            get {
                return ResourceManager.GetString("not_enough_readings", resourceCulture);
            }
        }
        
        public static string note_theme {
            get {
                return ResourceManager.GetString("note_theme", resourceCulture);
            }
        }
        
        public static string ok {
            get {
                return ResourceManager.GetString("ok", resourceCulture);
            }
        }
        
        public static string old {
            get {
                return ResourceManager.GetString("old", resourceCulture);
            }
        }
        
        public static string outbox_folder {
            get {
                return ResourceManager.GetString("outbox_folder", resourceCulture);
            }
        }
        
        public static string output_file_delete_failed {
            get {
                return ResourceManager.GetString("output_file_delete_failed", resourceCulture);
            }
        }
        
        public static string output_files_deleted {
            get {
                return ResourceManager.GetString("output_files_deleted", resourceCulture);
            }
        }
        
        public static string overwrite_inclinometer {
            get {
                return ResourceManager.GetString("overwrite_inclinometer", resourceCulture);
            }
        }
        
        public static string Pair_failure {
            get {
                return ResourceManager.GetString("Pair_failure", resourceCulture);
            }
        }
        
        public static string Paired_Devices {
            get {
                return ResourceManager.GetString("Paired_Devices", resourceCulture);
            }
        }
        
        public static string Pairing_failed1 {
            get {
                return ResourceManager.GetString("Pairing_failed1", resourceCulture);
            }
        }
        
        public static string Pairing_failed2 {
            get {
                return ResourceManager.GetString("Pairing_failed2", resourceCulture);
            }
        }
        
        public static string Pairing_failed3 {
            get {
                return ResourceManager.GetString("Pairing_failed3", resourceCulture);
            }
        }
        
        public static string Pairing_with {
            get {
                return ResourceManager.GetString("Pairing_with", resourceCulture);
            }
        }
        
        public static string pause_survey {
            get {
                return ResourceManager.GetString("pause_survey", resourceCulture);
            }
        }
        
        public static string permission_error {
            get {
                return ResourceManager.GetString("permission_error", resourceCulture);
            }
        }
        
        public static string please_check_file {
            get {
                return ResourceManager.GetString("please_check_file", resourceCulture);
            }
        }
        
        public static string please_wait_while_connecting {
            get {
                return ResourceManager.GetString("please_wait_while_connecting", resourceCulture);
            }
        }
        
        public static string plot {
            get {
                return ResourceManager.GetString("plot", resourceCulture);
            }
        }
        
        public static string plots_and_data {
            get {
                return ResourceManager.GetString("plots_and_data", resourceCulture);
            }
        }
        
        public static string probe {
            get {
                return ResourceManager.GetString("probe", resourceCulture);
            }
        }
        
        public static string probe_check {
            get {
                return ResourceManager.GetString("probe_check", resourceCulture);
            }
        }
        
        public static string probe_disconnected {
            get {
                return ResourceManager.GetString("probe_disconnected", resourceCulture);
            }
        }
        
        public static string probe_firmware {
            get {
                return ResourceManager.GetString("probe_firmware", resourceCulture);
            }
        }
        
        public static string profile {
            get {
                return ResourceManager.GetString("profile", resourceCulture);
            }
        }
        
        public static string profile_data {
            get {
                return ResourceManager.GetString("profile_data", resourceCulture);
            }
        }
        
        public static string pull {
            get {
                return ResourceManager.GetString("pull", resourceCulture);
            }
        }
        
        public static string pull_lockout {
            get {
                return ResourceManager.GetString("pull_lockout", resourceCulture);
            }
        }
        
        public static string pull_lockout_limit {
            get {
                return ResourceManager.GetString("pull_lockout_limit", resourceCulture);
            }
        }
        
        public static string qr {
            get {
                return ResourceManager.GetString("qr", resourceCulture);
            }
        }
        
        public static string reader {
            get {
                return ResourceManager.GetString("reader", resourceCulture);
            }
        }
        
        public static string reading {
            get {
                return ResourceManager.GetString("reading", resourceCulture);
            }
        }
        
        public static string Reconnect_failed {
            get {
                return ResourceManager.GetString("Reconnect failed", resourceCulture);
            }
        }
        
        public static string Reconnecting {
            get {
                return ResourceManager.GetString("Reconnecting", resourceCulture);
            }
        }
        
        public static string record {
            get {
                return ResourceManager.GetString("record", resourceCulture);
            }
        }
        
        public static string record_some_data {
            get {
                return ResourceManager.GetString("record_some_data", resourceCulture);
            }
        }
        
        public static string reel {
            get {
                return ResourceManager.GetString("reel", resourceCulture);
            }
        }
        
        public static string Reel_Bluetooth_busy {
            get {
                return ResourceManager.GetString("Reel_Bluetooth busy", resourceCulture);
            }
        }
        
        public static string reel_firmware {
            get {
                return ResourceManager.GetString("reel_firmware", resourceCulture);
            }
        }
        
        public static string reel_v {
            get {
                return ResourceManager.GetString("reel_v", resourceCulture);
            }
        }
        
        public static string restore_defaults {
            get {
                return ResourceManager.GetString("restore_defaults", resourceCulture);
            }
        }
        
        public static string retrieve_error {
            get {
                return ResourceManager.GetString("retrieve_error", resourceCulture);
            }
        }
        
        public static string retry {
            get {
                return ResourceManager.GetString("retry", resourceCulture);
            }
        }
        
        public static string save_as {
            get {
                return ResourceManager.GetString("save_as", resourceCulture);
            }
        }
        
        public static string save_error {
            get {
                return ResourceManager.GetString("save_error", resourceCulture);
            }
        }
        
        public static string saved {
            get {
                return ResourceManager.GetString("saved", resourceCulture);
            }
        }
        
        public static string scan {
            get {
                return ResourceManager.GetString("scan", resourceCulture);
            }
        }
        
        public static string Scanning {
            get {
                return ResourceManager.GetString("Scanning", resourceCulture);
            }
        }
        
        public static string select {
            get {
                return ResourceManager.GetString("select", resourceCulture);
            }
        }
        
        public static string send {
            get {
                return ResourceManager.GetString("send", resourceCulture);
            }
        }
        
        public static string send_files {
            get {
                return ResourceManager.GetString("send_files", resourceCulture);
            }
        }
        
        public static string serial_number {
            get {
                return ResourceManager.GetString("serial_number", resourceCulture);
            }
        }
        
        public static string share {
            get {
                return ResourceManager.GetString("share", resourceCulture);
            }
        }
        
        public static string share_no_file {
            get {
                return ResourceManager.GetString("share_no_file", resourceCulture);
            }
        }
        
        public static string site {
            get {
                return ResourceManager.GetString("site", resourceCulture);
            }
        }
        
        public static string site_name_validation {
            get {
                return ResourceManager.GetString("site_name_validation", resourceCulture);
            }
        }
        
        public static string sound {
            get {
                return ResourceManager.GetString("sound", resourceCulture);
            }
        }
        
        public static string sound_on {
            get {
                return ResourceManager.GetString("sound_on", resourceCulture);
            }
        }
        
        public static string stability {
            get {
                return ResourceManager.GetString("stability", resourceCulture);
            }
        }
        
        public static string stability_count {
            get {
                return ResourceManager.GetString("stability_count", resourceCulture);
            }
        }
        
        public static string stability_limit {
            get {
                return ResourceManager.GetString("stability_limit", resourceCulture);
            }
        }
        
        public static string start {
            get {
                return ResourceManager.GetString("start", resourceCulture);
            }
        }
        
        public static string start_0_pass {
            get {
                return ResourceManager.GetString("start_0_pass", resourceCulture);
            }
        }
        
        public static string start_180_pass {
            get {
                return ResourceManager.GetString("start_180_pass", resourceCulture);
            }
        }
        
        public static string start_survey {
            get {
                return ResourceManager.GetString("start_survey", resourceCulture);
            }
        }
        
        public static string stickup {
            get {
                return ResourceManager.GetString("stickup", resourceCulture);
            }
        }
        
        public static string success {
            get {
                return ResourceManager.GetString("success", resourceCulture);
            }
        }
        
        public static string survey {
            get {
                return ResourceManager.GetString("survey", resourceCulture);
            }
        }
        
        public static string survey_bookmark_clear {
            get {
                return ResourceManager.GetString("survey_bookmark_clear", resourceCulture);
            }
        }
        
        public static string survey_control {
            get {
                return ResourceManager.GetString("survey_control", resourceCulture);
            }
        }
        
        public static string survey_data {
            get {
                return ResourceManager.GetString("survey_data", resourceCulture);
            }
        }
        
        public static string survey_mode {
            get {
                return ResourceManager.GetString("survey_mode", resourceCulture);
            }
        }
        
        public static string system {
            get {
                return ResourceManager.GetString("system", resourceCulture);
            }
        }
        
        public static string system_information {
            get {
                return ResourceManager.GetString("system_information", resourceCulture);
            }
        }
        
        public static string system_label {
            get {
                return ResourceManager.GetString("system_label", resourceCulture);
            }
        }
        
        public static string tap {
            get {
                return ResourceManager.GetString("tap", resourceCulture);
            }
        }
        
        public static string tap_lockout {
            get {
                return ResourceManager.GetString("tap_lockout", resourceCulture);
            }
        }
        
        public static string tap_lockout_limit {
            get {
                return ResourceManager.GetString("tap_lockout_limit", resourceCulture);
            }
        }
        
        public static string tap_survey_mode {
            get {
                return ResourceManager.GetString("tap_survey_mode", resourceCulture);
            }
        }
        
        public static string themes {
            get {
                return ResourceManager.GetString("themes", resourceCulture);
            }
        }
        
        public static string timeout {
            get {
                return ResourceManager.GetString("timeout", resourceCulture);
            }
        }
        
        public static string top_depth {
            get {
                return ResourceManager.GetString("top_depth", resourceCulture);
            }
        }
        
        public static string top_depth_invalid {
            get {
                return ResourceManager.GetString("top_depth_invalid", resourceCulture);
            }
        }
        
        public static string top_depth_validation_feet {
            get {
                return ResourceManager.GetString("top_depth_validation_feet", resourceCulture);
            }
        }
        
        public static string top_depth_validation_meter {
            get {
                return ResourceManager.GetString("top_depth_validation_meter", resourceCulture);
            }
        }
        
        public static string tries {
            get {
                return ResourceManager.GetString("tries", resourceCulture);
            }
        }
        
        public static string units {
            get {
                return ResourceManager.GetString("units", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string Unstable_Sensor {
            get {
                return ResourceManager.GetString("Unstable_Sensor", resourceCulture);
            }
        }
        
        public static string update_error {
            get {
                return ResourceManager.GetString("update_error", resourceCulture);
            }
        }
        
        public static string use_bookmark {
            get {
                return ResourceManager.GetString("use_bookmark", resourceCulture);
            }
        }
        
        public static string user {
            get {
                return ResourceManager.GetString("user", resourceCulture);
            }
        }
        
        public static string user_limit {
            get {
                return ResourceManager.GetString("user_limit", resourceCulture);
            }
        }
        
        public static string version {
            get {
                return ResourceManager.GetString("version", resourceCulture);
            }
        }
        
        public static string view_data {
            get {
                return ResourceManager.GetString("view_data", resourceCulture);
            }
        }
        
        public static string wait {
            get {
                return ResourceManager.GetString("wait", resourceCulture);
            }
        }
        
        public static string wait_to_connect {
            get {
                return ResourceManager.GetString("wait_to_connect", resourceCulture);
            }
        }
    }
}
