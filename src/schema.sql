-- Electroid's tables in PostgreSQL; they match src/Models/Database1.ssdl (start.sh applies this file).
-- Deleting a row deletes its dependents (a user whose house goes keeps no house).
CREATE TABLE "Appliance" ("Id" serial PRIMARY KEY, "Name" text);
CREATE TABLE "BillType" ("Id" serial PRIMARY KEY, "Type" text, "Area" text, "Month" text);
CREATE TABLE "House" ("Id" serial PRIMARY KEY, "Address" text, "PhoneNumber" text, "BillType" int4 NOT NULL REFERENCES "BillType" ON DELETE CASCADE, "HouseSize" int4 NOT NULL, "ArduinoId" int4 NOT NULL);
CREATE TABLE "Bill" ("Id" serial PRIMARY KEY, "BillingMonth" text, "HouseId" int4 NOT NULL REFERENCES "House" ON DELETE CASCADE, "BillingTypeId" int4 NOT NULL REFERENCES "BillType" ON DELETE CASCADE, "Amount" float8 NOT NULL);
CREATE TABLE "Room" ("Id" serial PRIMARY KEY, "HouseId" int4 NOT NULL REFERENCES "House" ON DELETE CASCADE, "ArduinoId" int4 NOT NULL, "RoomName" text, "IPAddress" text, "RoomId" int4 NOT NULL);
CREATE TABLE "Device" ("Id" serial PRIMARY KEY, "RoomId" int4 NOT NULL REFERENCES "Room" ON DELETE CASCADE, "ApplianceId" int4 NOT NULL REFERENCES "Appliance" ON DELETE CASCADE, "ArduinoId" int4 NOT NULL, "Name" text, "Status" text, "Watt" float8 NOT NULL, "DeviceId" int4 NOT NULL);
CREATE TABLE "DeviceBill" ("Id" serial PRIMARY KEY, "UnitsConsumed" float8 NOT NULL, "DeviceId" int4 NOT NULL REFERENCES "Device" ON DELETE CASCADE, "BillId" int4 NOT NULL REFERENCES "Bill" ON DELETE CASCADE, "Amount" float8 NOT NULL);
CREATE TABLE "DeviceStatus" ("Id" serial PRIMARY KEY, "NonPrimaryDeviceId" int4 NOT NULL, "StartingTime" timestamp NOT NULL, "EndingTime" timestamp NOT NULL, "UserId" int4, "HouseId" int4 NOT NULL, "RoomId" int4 NOT NULL);
CREATE TABLE "OtherTax" ("Id" serial PRIMARY KEY, "Name" text, "Amount" float8 NOT NULL, "BillTypeId" int4 NOT NULL REFERENCES "BillType" ON DELETE CASCADE);
CREATE TABLE "SlabDetail" ("Id" serial PRIMARY KEY, "BillTypeId" int4 NOT NULL REFERENCES "BillType" ON DELETE CASCADE, "StartingLimit" int4 NOT NULL, "EndingLimit" int4 NOT NULL, "Charges" float8 NOT NULL);
CREATE TABLE "sysdiagrams" ("diagram_id" serial PRIMARY KEY, "name" text);
CREATE TABLE "TaxationDetail" ("Id" serial PRIMARY KEY, "Name" text, "Percentage" float8 NOT NULL, "BillTypeId" int4 NOT NULL REFERENCES "BillType" ON DELETE CASCADE);
CREATE TABLE "User" ("Id" serial PRIMARY KEY, "HouseId" int4 REFERENCES "House" ON DELETE SET NULL, "Name" text, "Password" text, "Status" text, "Type" text, "Age" int4 NOT NULL, "Gender" text);
