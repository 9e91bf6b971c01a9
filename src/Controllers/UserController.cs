/*
 * Handles users over Web API. Listing, create, update and delete go through the repository in rep,
 * while the GET that takes a name and password queries the Database1Entities1 context directly.
 * Responses rebuild each User with Id, HouseId, Name, Status, Type, Age and Gender, so Password is
 * never copied into what is sent back. Failures while reading are caught and answered with null.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class UserController : ApiController
    {
        public List<User> Get()
        {
            List<User> users = new List<User>();
            List<User> SendUser = new List<User>();
            // If getAllUsers throws, the action returns null rather than a list.
            try {
             users = rep.getAllUsers();
            }
            catch(Exception ex1)
            
            {
                return null;
                
            }
            User user = new User();
            for (int i = 0; i < users.Count; i++)
            {
                user = new User();
                user.Id = users[i].Id;
                user.HouseId = users[i].HouseId;
                user.Name = users[i].Name;
                user.Status = users[i].Status;
                user.Type = users[i].Type;
                user.Age = users[i].Age;
                user.Gender = users[i].Gender;
                SendUser.Add(user);
            }

            return SendUser;
        }

        [HttpGet]
        public User Get(string name, string password)
        {
            
            Database1Entities1 db = new Database1Entities1();
            User obj = new User();
            User user = new User();
           
            try
            {
                // First throws when no user matches both name and password exactly, and the catch
                // turns that into null. If several users match, the first one is used.
                obj = db.Users.First(x => x.Name == name && x.Password == password);
            }
            catch (Exception ex)
            {
                return null;
            }
            user.Id = obj.Id;
            user.HouseId = obj.HouseId;
            user.Name = obj.Name;
            user.Status = obj.Status;
            user.Type = obj.Type;
            user.Age = obj.Age;
            user.Gender = obj.Gender;

            return user;
        }

        // POST api/<controller>
        public HttpResponseMessage Post([FromBody]User obj)
        {
            if (obj!= null)
            {
                // A null body or a false from addUser gives 400, and true gives 201 with no body.
                if(rep.addUser(obj))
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
        public void Put(int id, [FromBody]User value)
        {
            rep.updateUser(value);
        }

        // DELETE api/<controller>/5
        public void Delete(int id)
        {
            rep.deleteUser(id);
        }
        /// <summary>
        /// This field is declared last, but as a field initializer it runs when the controller is
        /// constructed, so it is set before any action uses it.
        /// </summary>
        private IRepository rep = new Repository();
    }
}
