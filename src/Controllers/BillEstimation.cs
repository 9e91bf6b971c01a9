/*
 * Prices a house's electricity for one month from device on/off records and formats the results as
 * semicolon-delimited strings. calculateBill stores houseId in a field, charges each status record
 * through calculateBillOfDevice against the month's slabs, then adds taxes to the stored Bill.
 * Charges are added onto stored amounts, so each report method runs calculateBill, reads the
 * figures, then zeroes them with setToNull. getTotalUnits prices a unit count with the same slabs
 * and taxes without touching stored data.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Electroid.Controllers
{
    public class BillEstimation
    {
        Repository repository = new Repository();
        /// <summary>
        /// calculateBill sets this field and calculateBillOfDevice reads it for the bill-type
        /// lookup, so calculateBill must run first on this instance.
        /// </summary>
        private int houseId;

        public void calculateBillOfDevice(DeviceStatu ds, int billId, string month)
        {
            BillType bt = repository.getBillType(month, houseId);
            List<SlabDetail> slabDetailList = bt.SlabDetails.ToList();
            House house = repository.getHouseById(ds.HouseId);
            Bill bill = repository.getBill(house, bt);

            double chargesPerUnit = 0;
            double amountOfDevice = 0;
            double totalBillUnits = repository.totalUnits(house);
            // Energy in kWh is hours switched on times kilowatts. Example: 90 minutes at 2000 W
            // gives 1.5 × 2 = 3 units.
            double deviceUnits = (ds.EndingTime.Subtract(ds.StartingTime)).TotalHours;
            deviceUnits *= repository.getDevice(ds).Watt / 1000d;
            double deviceBillUnits = deviceUnits;

            // Prices one unit at a time, advancing a running total that starts from
            // repository.totalUnits for the house, so each unit pays the rate of the slab
            // (StartingLimit, EndingLimit] that holds its position. Example: total 99.5, slabs
            // (0,100] at 5 and (100,200] at 7, device 1.5 units: the whole unit lifts the total to
            // 100.5 and costs 7; the 0.5 remainder lifts it to 101 and costs 3.5; amount 10.5.
            while (deviceUnits > 0)
            {
                if (deviceUnits < 1)
                {
                    totalBillUnits += deviceUnits;
                    foreach (SlabDetail s in slabDetailList)
                    {
                        // Every slab whose range holds the total adds its charge, and a total that
                        // falls in no slab adds nothing.
                        if (totalBillUnits > s.StartingLimit && totalBillUnits <= s.EndingLimit)
                        {
                            chargesPerUnit = deviceUnits * s.Charges;
                            amountOfDevice += chargesPerUnit;
                        }
                    }
                    deviceUnits = 0;
                }
                else
                {
                    deviceUnits -= 1;
                    totalBillUnits += 1;
                    foreach (SlabDetail s in slabDetailList)
                    {
                        if (totalBillUnits > s.StartingLimit && totalBillUnits <= s.EndingLimit)
                        {
                            chargesPerUnit = 1 * s.Charges;
                            amountOfDevice += chargesPerUnit;
                        }
                    }
                }
            }
            // The amount and the unrounded units go onto the device's DeviceBill for this bill,
            // the amount also goes onto the house Bill, and both are saved.
            DeviceBill db = repository.getDeviceBill(repository.getDevice(ds).Id, bill.Id);
            db.Amount += amountOfDevice;
            db.UnitsConsumed += deviceBillUnits;
            bill.Amount += amountOfDevice;
            repository.updateBill(bill);
            repository.updateDeviceBill(db);
        }

        public string getEstimatedBill(int houseId, int month, int year)
        {

            DateTime cur_time = DateTime.Now;
            //Given month is current month
            BillType bt = repository.getBillType(getMonthName(month) + ":" + year, houseId);
            // The current month is projected from usage so far, while any other month reports the
            // stored figures without recalculating them.
            if ((cur_time.Month == month) && (cur_time.Year == year))
            {
                string str = "Current Units:";
                calculateBill(houseId, month, year);
                double units = repository.totalUnits(repository.getHouseById(houseId));
                Bill bill = repository.getBill(repository.getHouseById(houseId), bt);
                str += Math.Round(units, 2, MidpointRounding.AwayFromZero) + ";";
                str += "Current Amount :" + Math.Round(bill.Amount, 2, MidpointRounding.AwayFromZero) + ";";
                // Takes the average units per day so far times the days in the month. Example: 120
                // units on day 10 of a 30-day month gives 12 × 30 = 360.
                str += "Expected Units:" + Math.Round((units / cur_time.Day) * DateTime.DaysInMonth(year, month), 2, MidpointRounding.AwayFromZero) + ";";
                str += "Expected Amount :" + Math.Round(getTotalUnits((units / cur_time.Day) * DateTime.DaysInMonth(year, month), bt), 2, MidpointRounding.AwayFromZero);
                // Zeroes what calculateBill just added, so the next request starts from zero.
                setToNull(bill, houseId, month, year);
                return str;
            }
            else
            {
                Bill bill = repository.getBill(repository.getHouseById(houseId), bt);
                string res = "Total Units:";
                res += repository.totalUnits(repository.getHouseById(houseId)) + ";";
                res += "Bill:" + bill.Amount;
                return res;
            }

        }

        /// <summary>
        /// This reset is needed because the charging methods add onto stored amounts with +=, so
        /// without it repeated reports would stack charges. It zeroes the Bill amount and each
        /// DeviceBill's amount and units; houseId, month and year are not read.
        /// </summary>
        public void setToNull(Bill b, int houseId, int month, int year)
        {
            b.Amount = 0;
            foreach (DeviceBill d in b.DeviceBills)
            {
                d.Amount = 0;
                d.UnitsConsumed = 0;
                repository.updateDeviceBill(d);
            }
            repository.updateBill(b);
        }
        /// <summary>
        /// Parameters run houseId, year, month, unlike the sibling report methods. Yields one
        /// string per DeviceBill with device name, amount, units and room name.
        /// </summary>
        public List<string> getEachDeviceBill(int houseId, int year, int month)
        {
            calculateBill(houseId, month, year);
            double units = repository.totalUnits(repository.getHouseById(houseId));
            List<DeviceBill> allDeviceBill = repository.getDeviceBills(houseId, getMonthName(month) + ":" + year);
            BillType bt = repository.getBillType(getMonthName(month) + ":" + year, houseId);
            Bill bill = repository.getBill(repository.getHouseById(houseId), bt);
            List<string> deviceDetails = new List<string>();
            string str;
            foreach (DeviceBill d in allDeviceBill)
            {
                // Reads d.Device and d.Device.Room, so those linked objects must be present on the
                // DeviceBills that getDeviceBills returns.
                str = "Device Name :" + d.Device.Name + ";";
                str += "Amount :" + Math.Round(d.Amount, 2, MidpointRounding.AwayFromZero) + ";";
                str += "Units :" + Math.Round(d.UnitsConsumed, 2, MidpointRounding.AwayFromZero) + ";";
                str += "Room :" + d.Device.Room.RoomName;
                deviceDetails.Add(str);
            }
            setToNull(bill, houseId, month, year);
            return deviceDetails;
        }
        public List<string> getdeviceDetails(int houseId, int month, int year)
        {
            calculateBill(houseId, month, year);
            double tot_units = repository.totalUnits(repository.getHouseById(houseId));
            List<DeviceBill> deviceBills = repository.getDeviceBills(houseId, getMonthName(month) + ":" + year);
            List<Device> devices = repository.getAllDevices();


            //Removing the redundant Device Names
            for (int i = 0; i < devices.Count; i++)
            {
                // After a removal, j steps back so the element shifted into slot j is compared
                // too; the first device with each name stays.
                for (int j = i + 1; j < devices.Count; j++)
                {
                    if (devices[i].Name == devices[j].Name)
                    {
                        devices.Remove(devices[j]);
                        j = j - 1;
                    }
                }
            }
            double[] device_units = new double[devices.Count];
            foreach (DeviceBill s in deviceBills)
            {
                for (int i = 0; i < devices.Count; i++)
                {
                    if (s.Device.Name == devices[i].Name)
                    {
                        device_units[i] += s.UnitsConsumed;
                    }
                }
            }
            string[] deviceString = new string[devices.Count];
            for (int i = 0; i < devices.Count; i++)
            {
                // Despite the Units label, this value is a fraction of tot_units. Example: two
                // devices named Fan with 3 and 2 units and a total of 20 give 0.25. A zero total
                // makes the double division give NaN or Infinity.
                deviceString[i] = "Device Name:" + devices[i].Name + ";Units:" + Math.Round(device_units[i] / tot_units, 2, MidpointRounding.AwayFromZero);
            }
            BillType bt = repository.getBillType(getMonthName(month) + ":" + year, houseId);
            Bill bill = repository.getBill(repository.getHouseById(houseId), bt);
            setToNull(bill, houseId, month, year);
            return deviceString.ToList();
        }

        /// <summary>
        /// Sums the units and amounts of the month's DeviceBills per room by Device.RoomId; a room
        /// with no bills reports 0.
        /// </summary>
        public List<string> getRoomBill(int houseId, int month, int year)
        {
            calculateBill(houseId, month, year);
            List<DeviceBill> deviceBills = repository.getDeviceBills(houseId, getMonthName(month) + ":" + year);
            BillType bt = repository.getBillType(getMonthName(month) + ":" + year, houseId);
            Bill bill = repository.getBill(repository.getHouseById(houseId), bt);
            List<string> roomDetails = new List<string>();
            foreach (Room r in repository.getRooms(houseId))
            {
                double units = 0, amount = 0;
                foreach (DeviceBill d in deviceBills.Where(x => x.Device.RoomId == r.Id))
                {
                    units += d.UnitsConsumed;
                    amount += d.Amount;
                }
                roomDetails.Add("Room Name:" + r.RoomName + ";Units:" + Math.Round(units, 2, MidpointRounding.AwayFromZero) + ";Amount:" + Math.Round(amount, 2, MidpointRounding.AwayFromZero));
            }
            setToNull(bill, houseId, month, year);
            return roomDetails;
        }

        public void calculateBill(int houseId, int month, int year)
        {
            this.houseId = houseId;
            House house = repository.getHouseById(houseId);
            BillType bt = repository.getBillType(getMonthName(month) + ":" + year, houseId);
            List<DeviceStatu> lst = repository.getDeviceStats(house, month, year);

            double taxation = 0;
            foreach (DeviceStatu ds in lst)
            {
                calculateBillOfDevice(ds, bt.Id, getMonthName(month) + ":" + year);
            }

            //Considering Bills
            Bill bill = repository.getBill(house, bt);

            // Percentages are fractions applied to the slab charges and summed before fixed taxes
            // are added, so fixed taxes are not taxed. Example: charges 500, rate 0.1 and fixed
            // tax 20 give 500 + 20 + 50 = 570.
            foreach (TaxationDetail t in bt.TaxationDetails.ToList())
            {
                taxation += bill.Amount * t.Percentage;
            }

            //Other taxes
            foreach (OtherTax o in bt.OtherTaxes.ToList())
            {
                bill.Amount += o.Amount;
            }

            bill.Amount += taxation;
            repository.updateBill(bill);

        }

        /// <summary>
        /// Returns an amount, not units, for a given unit count, and neither reads nor changes
        /// stored bills.
        /// </summary>
        public double getTotalUnits(double units, BillType bt)
        {
            double chargesPerUnit = 0;
            double taxation = 0;
            List<SlabDetail> slabDetailList = bt.SlabDetails.ToList();

            // Charges from the top down: each pass prices one unit at the slab holding the current
            // count, and once a unit is taken a later slab in the same pass may match the new
            // count. A remainder below 1 is priced as a fraction. Example: slabs (0,2] at 5 and
            // (2,10] at 8 with 3.5 units give 8 + 8 + 5 + 0.5 × 5 = 23.5.
            while (units > 0)
            {
                double unitsLeft = units;
                foreach (SlabDetail s in slabDetailList)
                {
                    if (units > s.StartingLimit && units <= s.EndingLimit)
                    {
                        if (units < 1)
                        {
                            chargesPerUnit += (units * s.Charges);
                            units = 0;
                        }
                        else
                        {
                            chargesPerUnit += (s.Charges);
                            units -= 1;
                        }
                    }
                }
                // No slab holds these units: they carry no charge.
                if (units == unitsLeft)
                {
                    // A remainder below 1 goes negative here, which ends the loop.
                    units -= 1;
                }
            }

            // Follows the same order as calculateBill: percentages on the slab charges first,
            // fixed amounts after.
            foreach (TaxationDetail td in bt.TaxationDetails)
            {
                taxation += chargesPerUnit * (td.Percentage);
            }

            foreach (OtherTax o in bt.OtherTaxes)
            {
                chargesPerUnit += o.Amount;
            }

            return chargesPerUnit + taxation;

        }
        /// <summary>
        /// Gives the month part of the Name:Year keys, for example 3 gives March. Outside 1 to 12
        /// it returns null, which concatenation treats as empty, leaving a key that starts with the
        /// colon.
        /// </summary>
        private string getMonthName(int month)
        {
            switch (month)
            {
                case 1: return "January";
                case 2: return "Feburary";
                case 3: return "March";
                case 4: return "April";
                case 5: return "May";
                case 6: return "June";
                case 7: return "July";
                case 8: return "August";
                case 9: return "September";
                case 10: return "October";
                case 11: return "November";
                case 12: return "December";
            }
            return null;
        }
    }
}
