/*
 * Serves room records over Web API, and every action delegates to a Repository created with each
 * controller instance. Both GET actions rebuild each Room from the repository's list, copying Id,
 * HouseId, ArduinoId, RoomName, IPAddress and RoomId, so only those fields reach the client.
 * Unlike the other lookups, the by-id GET answers with a list, because getRoomsById returns one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Electroid.Models;

namespace Electroid.Controllers
{
    public class RoomController : ApiController
    {
        IRepository rep = new Repository();
        // GET api/<controller>
        public List<Room> Get()
        {
            List<Room> rooms = new List<Room>();
            List<Room> SendRoom = new List<Room>();
            Room room = new Room();
            // There is no try here, so an exception from getAllRooms propagates out of the action.
            // The by-id version instead catches it and returns null.
            rooms = rep.getAllRooms();
            for(int i=0;i<rooms.Count;i++)
            { room = new Room();
                room.Id = rooms[i].Id;
                room.HouseId = rooms[i].HouseId;
                room.ArduinoId = rooms[i].ArduinoId;
                room.RoomName = rooms[i].RoomName;
                room.IPAddress = rooms[i].IPAddress;
                room.RoomId = rooms[i].RoomId;
                SendRoom.Add(room);
            }
            return SendRoom;
        }

        // GET api/<controller>/5
        public List<Room> Get(int id)
        {
            try
            {
                List<Room> rooms = new List<Room>();
                List<Room> SendRoom = new List<Room>();
                Room room = new Room();
                // The rooms are copied one by one, and an empty result gives an empty list, not
                // null.
                rooms = rep.getRoomsById(id);
                for(int i=0;i<rooms.Count;i++)
                { room = new Room();
                    room.Id = rooms[i].Id;
                    room.HouseId = rooms[i].HouseId;
                    room.ArduinoId = rooms[i].ArduinoId;
                    room.RoomName = rooms[i].RoomName;
                    room.IPAddress = rooms[i].IPAddress;
                    room.RoomId = rooms[i].RoomId;
                    SendRoom.Add(room);
                }
                return SendRoom;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // POST api/<controller>
        public HttpResponseMessage Post([FromBody]Room value)
        {
            // A null body or a false from addRoom gives 400, and success gives 201 with no body.
            if (value != null)
            {
                if (rep.addRoom(value))
                {
                    return new HttpResponseMessage(HttpStatusCode.Created);
                }
                else
                {
                    return new HttpResponseMessage(HttpStatusCode.BadRequest);
                }
            }
            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }

        // PUT api/<controller>/5
        public void Put(int id, [FromBody]Room value)
        {
            // Only the body reaches updateRoom; the id from the route is not passed on.
            rep.updateRoom(value);
        }

        // DELETE api/<controller>/5
        public void Delete(int id)
        {
            rep.deleteRoom(id);
        }
    }
}
