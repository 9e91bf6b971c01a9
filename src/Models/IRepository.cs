/*
 * Declares the data-access contract for the electricity model: users, houses, rooms, appliances,
 * devices, device bills, device statuses, bill types, taxation details, bills, other taxes and
 * slab details. Each entity gets add, get-all, a lookup, delete and update operations. Add methods
 * report success as a bool, except addHouse. Delete and update return nothing. Repository, in this
 * same namespace, implements it.
 */
using System.Collections.Generic;
using System.Security.Policy;

namespace Electroid.Models
{
    internal interface IRepository
    {
        //Model layer Repo
        bool addUser(User obj);
        List<User> getAllUsers();
        /// <summary>
        /// Repository returns null for an unknown Id here, while its other single-row lookups by Id
        /// throw instead.
        /// </summary>
        User getUserById(int id);

        //house
        List<House> getAllHouses();
        House getHouseById(int id);
        /// <summary>
        /// This is the one add method with no success result, so a failed insert cannot be detected
        /// by the caller.
        /// </summary>
        void addHouse(House obj);
        List<Room> getAllRooms();
        /// <summary>
        /// id is a house Id; the result is every room in that house, or an empty list.
        /// </summary>
        List<Room> getRoomsById(int id);
        bool addRoom(Room obj);

        //appliance
        bool addAppliance(Appliance obj);
        List<Appliance> getAllAppliances();
        Appliance getApplianceById(int id);

        //device
        bool addDevice(Device obj);
        List<Device> getAllDevices();
        /// <summary>
        /// id is a house Id; the result is the devices placed in any room of that house.
        /// </summary>
        List<Device> getDevicesById(int id);

        //device bill
        bool addDeviceBill(DeviceBill obj);
        List<DeviceBill> getAllDeviceBills();
        DeviceBill getDeviceBillById(int id);

        //device status
        bool addDeviceStatus(DeviceStatu obj);
        List<DeviceStatu> getAllDevicesStatus();
        DeviceStatu getDeviceStatusById(int id);

        //bill type
        bool addBillType(BillType obj);
        List<BillType> getAllBillTypes();
        BillType getBillTypeById(int id);
        void deleteBillType(int id);
        void updateBillType(BillType obj);

        //Model layer end

        //Bill Formulation dependency
        TaxationDetail getTaxationDetailById(int id);
        bool addTaxationDetail(TaxationDetail obj);
        List<TaxationDetail> getAllTaxationDetails();

        /**
         * delete
         */

        void deleteUser(int id);
        void deleteHouse(int id);
        void deleteAppliance(int id);
        void deleteDevice(int id);
        void deleteRoom(int id);
        void deleteDeviceBill(int id);
        void deleteDeviceStatus(int id);
        void deleteTaxationDetail(int id);

        /**
         * update
         */

        void updateUser(User obj);
        /// <summary>
        /// Update methods overwrite the stored row that has obj's Id with every property value
        /// carried by obj.
        /// </summary>
        void updateAppliance(Appliance obj);
        void updateDeviceBill(DeviceBill obj);
        void updateDevice(Device obj);
        void updateDeviceStatus(DeviceStatu obj);
        void updateHouse(House obj);
        void updateRoom(Room obj);
        void updateTaxationDetail(TaxationDetail obj);

        bool addBill(Bill obj);
        List<Bill> getAllBill();
        Bill getBillById(int id);
        void deleteBill(int id);
        void updateBill(Bill obj);

        bool addOtherTax(OtherTax obj);
        List<OtherTax> getAllOtherTaxes();
        OtherTax getOtherTaxById(int id);
        void deleteOtherTax(int id);
        void updateOtherTax(OtherTax obj);

        bool addSlabDetail(SlabDetail obj);
        List<SlabDetail> getAllSlabDetails();
        SlabDetail getSlabDetailById(int id);
        void deleteSlabDetail(int id);
        void updateSlabDetail(SlabDetail obj);
    }
}
