// One class under two names: the files call the controller, its device-type enum and its
// transaction data by both spellings (see README, "One definition per type").
global using ZALNORIA_DEVICE_Types = GardaTia.IDT_DEVICE_Types;
global using ZALNORIATransactionData = GardaTia.IDTTransactionData;
