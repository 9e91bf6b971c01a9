/*
 * Implements IRepository over one Entity Framework context, created with the repository and shared
 * by every method, so all reads and writes go through the same change tracker. Add methods insert
 * and save at once and turn any exception into false. Deletes load the row by Id, remove it and
 * save. Updates mark the passed object as modified and save it. Extra helpers serve billing: they
 * gather a house's devices, its monthly device statuses, its bill type and slab rows, sum consumed
 * units, and find or create zero-valued Bill and DeviceBill rows.
 */
using Electroid.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Electroid.Models
{
    public class Repository : IRepository
    {
        /// <summary>
        /// One context lives as long as the repository and is not disposed here, so entities
        /// returned by one call stay tracked and can be passed back to later update calls on this
        /// same instance.
        /// </summary>
        Database1Entities1 de = new Database1Entities1();
        public bool addUser(User obj)
        {
            try
            {
                // Add then SaveChanges runs immediately, so every successful add is already in the
                // database when true is returned.
                de.Users.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including a database constraint failure, is reduced to false, and
                // the error itself is dropped.
                return false;
            }
        }

        public List<User> getAllUsers()
        {
            return de.Users.ToList();
        }

        public User getUserById(int id)
        {
            // FirstOrDefault gives null for a missing Id instead of throwing, unlike First used by
            // the other single-row lookups.
            var user = de.Users.FirstOrDefault(x => x.Id == id);
            return user;
        }

        //houses
        public void addHouse(House obj)
        {
            // Exceptions are caught and only their message is kept in a local, so the caller gets
            // no sign of whether the house was saved.
            try
            {
                de.Houses.Add(obj);
                de.SaveChanges();
            }
            catch (Exception e)
            {
                String s = e.Message;
            }
        }
        
        public List<House> getAllHouses()
        {
            return de.Houses.ToList();
        }

        public House getHouseById(int id)
        {
            // First throws InvalidOperationException when no house has this Id.
            return de.Houses.First(x => x.Id == id);
        }

        public List<Room> getAllRooms()
        {
            return de.Rooms.ToList();
        }

        public List<Room> getRoomsById(int id)
        {
            // Matches on HouseId, so the argument is a house Id, not a room Id.
            return de.Rooms.Where(x => x.HouseId == id).ToList();
        }

        public bool addRoom(Room obj)
        {
            try
            {
                de.Rooms.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public bool addAppliance(Appliance obj)
        {
            try
            {
                de.Appliances.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public List<Appliance> getAllAppliances()
        {
            return de.Appliances.ToList();
        }

        public Appliance getApplianceById(int id)
        {
            return de.Appliances.First(x => x.Id == id);
        }

        public bool addDevice(Device obj)
        {
            try
            {
                de.Devices.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public List<Device> getAllDevices()
        {
            return de.Devices.ToList();
        }

        public List<Device> getDevicesById(int id)
        {
            // Loads the house's rooms and the whole Devices table, then matches them in memory.
            // For rooms with Ids 5 then 3 and devices d1 (room 3) then d2 (room 5), the nested
            // loops yield d2, d1: room order first, then table order.
            List<Room> rooms = new List<Room>();
            rooms = de.Rooms.Where(x => x.HouseId == id).ToList();
            List<Device> devices = new List<Device>();
            devices = de.Devices.ToList();
            List<Device> houseDevices = new List<Device>();


            for (int i = 0; i < rooms.Count; i++)
            {
                for (int j = 0; j < devices.Count; j++)
                {
                    // A device has a single RoomId, so it can match at most one room and is added
                    // at most once.
                    if (rooms[i].Id == devices[j].RoomId)
                    {
                        houseDevices.Add(devices[j]);
                 }
                }

            }


            return houseDevices.ToList();
        }

        public bool addDeviceBill(DeviceBill obj)
        {
            try
            {
                de.DeviceBills.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public List<DeviceBill> getAllDeviceBills()
        {
            return de.DeviceBills.ToList();
        }

        public DeviceBill getDeviceBillById(int id)
        {
            // Throws InvalidOperationException when the Id is absent; callers that may pass
            // unknown Ids must catch it.
            return de.DeviceBills.First(x => x.Id == id);
        }

        public bool addDeviceStatus(DeviceStatu obj)
        {
            try
            {
                de.DeviceStatus.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public List<DeviceStatu> getAllDevicesStatus()
        {
            return de.DeviceStatus.ToList();
        }

        public DeviceStatu getDeviceStatusById(int id)
        {
            return de.DeviceStatus.First(x => x.Id == id);
        }

        public bool addTaxationDetail(TaxationDetail obj)
        {
            try
            {
                de.TaxationDetails.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /**
         * get all
         */

        public List<TaxationDetail> getAllTaxationDetails()
        {
            return de.TaxationDetails.ToList();
        }

        public bool addBillType(BillType obj)
        {
            try
            {
                de.BillTypes.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public List<BillType> getAllBillTypes()
        {
            return de.BillTypes.ToList();
        }

        public BillType getBillTypeById(int id)
        {
            return de.BillTypes.First(x => x.Id == id);
        }

        /// <summary>
        /// Lookup, remove and save, the pattern every delete method here follows. If the Id is
        /// absent, First throws before anything is removed or saved. The BillType created on the
        /// next line is replaced by the loaded one.
        /// </summary>
        public void deleteBillType(int id)
        {
            BillType obj = new BillType();
            obj = de.BillTypes.First(x => x.Id == id);
            de.BillTypes.Remove(obj);
            de.SaveChanges();
        }

        public void updateBillType(BillType obj)
        {
            
            // Setting the state to Modified attaches obj if it is not tracked and marks every
            // property changed, so SaveChanges writes all columns from obj to the row with its Id.
            // Properties left unset on obj are written as they are.
            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }



        /**
         * get one
         */
        
        public TaxationDetail getTaxationDetailById(int id)
        {
            return de.TaxationDetails.First(x => x.Id == id);
        }

        /**
         * delete
         */

        public void deleteUser(int id)
        {
            User obj = new User();
            // A missing Id throws here, before Remove or SaveChanges run.
            obj = de.Users.First(x => x.Id == id);
            de.Users.Remove(obj);
            de.SaveChanges();
        }

        public void deleteAppliance(int id)
        {
            Appliance obj = new Appliance();
            obj = de.Appliances.First(x => x.Id == id);
            de.Appliances.Remove(obj);
            de.SaveChanges();
        }


        public void deleteDeviceBill(int id)        
        {
            DeviceBill obj = new DeviceBill();
            obj = de.DeviceBills.First(x => x.Id == id);
            de.DeviceBills.Remove(obj);
            de.SaveChanges();
        }


        public void deleteDevice(int id)
        {
            Device obj = new Device();
            obj = de.Devices.First(x => x.Id == id);
            de.Devices.Remove(obj);
            de.SaveChanges();
        }


        public void deleteDeviceStatus(int id)
        {
            DeviceStatu obj = new DeviceStatu();
            obj = de.DeviceStatus.First(x => x.Id == id);
            de.DeviceStatus.Remove(obj);
            de.SaveChanges();
        }


        public void deleteHouse(int id)
        {
            House obj = new House();
            obj = de.Houses.First(x => x.Id == id);
            de.Houses.Remove(obj);
            de.SaveChanges();
        }


        public void deleteRoom(int id)
        {
            Room obj = new Room();
            obj = de.Rooms.First(x => x.Id == id);
            de.Rooms.Remove(obj);
            de.SaveChanges();
        }

        public void deleteTaxationDetail(int id)
        {
            TaxationDetail obj = new TaxationDetail();
            obj = de.TaxationDetails.First(x => x.Id == id);
            de.TaxationDetails.Remove(obj);
            de.SaveChanges();
        }

        /**
         * update
         */

        public void updateUser(User obj)
        {
            // If the context already tracks a different instance with the same key, Entity
            // Framework throws rather than attach obj.
            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }

        public void updateAppliance(Appliance obj)
        {
            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }


        public void updateDeviceBill(DeviceBill obj)
        {
            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }


        public void updateDevice(Device obj)
        {
            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }


        public void updateDeviceStatus(DeviceStatu obj)
        {
            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }


        public void updateHouse(House obj)
        {
            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }


        public void updateRoom(Room obj)
        {
            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }

        public void updateTaxationDetail(TaxationDetail obj)
        {
            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }


        /// <summary>
        /// Stores a bill; getBill below relies on this to persist the bills it creates.
        /// </summary>
        public bool addBill(Bill obj)
        {
            try
            {
                de.Bills.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public List<Bill> getAllBill()
        {
            return de.Bills.ToList();
        }

        public Bill getBillById(int id)
        {
            // Throws InvalidOperationException when no bill has this Id.
            return de.Bills.First(x => x.Id == id);
        }

        public void deleteBill(int id)
        {
            Bill obj = new Bill();
            obj = de.Bills.First(x => x.Id == id);
            de.Bills.Remove(obj);
            de.SaveChanges();
        }

        public void updateBill(Bill obj)
        {

            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }

        //otherTax

        public bool addOtherTax(OtherTax obj)
        {
            try
            {
                de.OtherTaxes.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public List<OtherTax> getAllOtherTaxes()
        {
            // Returns all OtherTax rows; the list is empty when the table has none.
            return de.OtherTaxes.ToList();
        }

        public OtherTax getOtherTaxById(int id)
        {
            return de.OtherTaxes.First(x => x.Id == id);
        }

        public void deleteOtherTax(int id)
        {
            OtherTax obj = new OtherTax();
            obj = de.OtherTaxes.First(x => x.Id == id);
            de.OtherTaxes.Remove(obj);
            de.SaveChanges();
        }

        public void updateOtherTax(OtherTax obj)
        {

            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }

        //SlabDetail
        public bool addSlabDetail(SlabDetail obj)
        {
            try
            {
                de.SlabDetails.Add(obj);
                de.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public List<SlabDetail> getAllSlabDetails()
        {
            return de.SlabDetails.ToList();
        }

        public SlabDetail getSlabDetailById(int id)
        {
            // Throws InvalidOperationException when no slab row has this Id.
            return de.SlabDetails.First(x => x.Id == id);
        }

        public void deleteSlabDetail(int id)
        {
            SlabDetail obj = new SlabDetail();
            obj = de.SlabDetails.First(x => x.Id == id);
            de.SlabDetails.Remove(obj);
            de.SaveChanges();
        }

        public void updateSlabDetail(SlabDetail obj)
        {

            de.Entry(obj).State = System.Data.Entity.EntityState.Modified;
            de.SaveChanges();
        }

        public List<DeviceStatu> getDeviceStats(House h, int month, int year)
        {
            // Keeps status rows of the house whose StartingTime falls in the given calendar month,
            // 1 to 12, and year. Only h.Id is read from h.
            return de.DeviceStatus.Where(x => (x.HouseId == h.Id)&&(x.StartingTime.Month==month)&&(x.StartingTime.Year==year)).ToList();
        }

        public BillType getBillType(String month, int houseId)
        {
            // Loads the house to read its BillType value, then returns the bill type with that Id.
            // First throws when either the house or that bill type is missing.
            House h = de.Houses.First(x => x.Id == houseId);
            return de.BillTypes.First(x => x.Id == h.BillType);           
        }

        public List<Device> getDevices(int houseId)
        {
            // Returns the same devices as getDevicesById, but in Devices table order, because the
            // outer loop runs over devices and the inner one over rooms.
            List<Room> rooms = new List<Room>();
            rooms = de.Rooms.Where(z => z.HouseId == houseId).ToList();
            List<Device> houseDevices = new List<Device>();
            List<Device> devices = new List<Device>();
            devices = de.Devices.ToList();


            for (int i = 0; i < devices.Count; i++)
            {
                for (int j = 0; j < rooms.Count; j++)
                {
                    if (devices[i].RoomId == rooms[j].Id)
                    {
                        houseDevices.Add(devices[i]);
                        // Stops scanning rooms once the device's room is found, so each device is
                        // added only once.
                        break;
                    }
                }

            }


            return houseDevices;
        }

        public List<SlabDetail> getSlabDetails(int billId)
        {
            // billId is compared with the Id of each slab's related BillType, so this returns the
            // slab rows belonging to that bill type.
            return de.SlabDetails.Where(x => (x.BillType.Id == billId)).ToList();
        }

        public Bill getBill(House house, BillType billType)
        {
            // Find-or-create keyed on house and billing type: an existing bill is returned as it
            // is.
            Bill bill = de.Bills.FirstOrDefault(x => (x.HouseId==house.Id)&&(x.BillingTypeId==billType.Id));

            if (bill == null)
            {
                // A new bill starts at amount 0, takes BillingMonth from the bill type, and is
                // linked through the House navigation property instead of HouseId.
                bill = new Bill();
                bill.Amount = 0;
                bill.BillingTypeId = billType.Id;
                bill.BillingMonth = billType.Month;
                bill.House = house;
                // addBill's bool is not checked, so the new bill is returned whether or not it was
                // saved.
                addBill(bill);

            }

            return bill;

        }

        public DeviceBill getDeviceBill(int deviceId, int billId)
        {
            // Find-or-create keyed on the DeviceId and BillId pair, so repeated calls with the
            // same pair return the same stored row.
            DeviceBill deviceBill = de.DeviceBills.FirstOrDefault(x => (x.DeviceId==deviceId)&&(x.BillId==billId));
                
            if(deviceBill == null)
            {
                // A new row starts with zero units and zero amount. As in getBill, the result of
                // the add is not checked.
                deviceBill = new DeviceBill();
                deviceBill.DeviceId = deviceId;
                deviceBill.BillId = billId;
                deviceBill.UnitsConsumed = 0;
                deviceBill.Amount = 0;
                addDeviceBill(deviceBill);
                return deviceBill;
            }

            return deviceBill;

        }

        public double totalUnits(House h)
        {
            // Walks rooms, their devices and each device's bills through navigation properties. It
            // adds up UnitsConsumed from every device bill, whatever bill or month it belongs to.
            // No rooms gives 0. Bills of 10 and 5 units on one device and 4 on another give 19.
            double sum = 0;
            List<Room> rooms = h.Rooms.ToList();
         
            foreach(Room r in rooms)
            {
                List<Device> devices = r.Devices.ToList();

                foreach(Device d in devices)
                {
                    

                    for(int i = 0; i < d.DeviceBills.Count; i++)
                    {
                        sum = sum + d.DeviceBills.ToList()[i].UnitsConsumed;
                    }
                }
               
            }
            return sum;
                  
        }
        public Device getDevice(DeviceStatu ds)
        {
            // Resolves by position, not by key: ds.RoomId picks the room at that 1-based position
            // among the house's rooms in query order. ds.NonPrimaryDeviceId then picks the device
            // at that 1-based position within that room. RoomId 2 and NonPrimaryDeviceId 1 give
            // the first device of the second room. Zero or a position past the end throws
            // ArgumentOutOfRangeException.
            Room r = de.Rooms.Where(x => x.HouseId == ds.HouseId).ToList()[ds.RoomId-1];
            return de.Devices.Where(x => x.RoomId == r.Id).ToList()[ds.NonPrimaryDeviceId-1];
        }

        public BillType getBillType(string month, House house)
        {
            return null;
        }

        public List<DeviceBill> getDeviceBills(int houseId, string month)
        {
            // Follows DeviceBill to Device to Room to match the house, and to Bill to match
            // BillingMonth. The month string must equal the stored value exactly.
            return de.DeviceBills.Where(x => (x.Device.Room.HouseId == houseId) && (x.Bill.BillingMonth == month)).ToList();
        }

        public List<Room> getRooms(int houseId)
        {
            // Gives the same rooms as getRoomsById for the same house Id.
            return de.Rooms.Where(x => (x.HouseId == houseId)).ToList();
        }
    }
}
