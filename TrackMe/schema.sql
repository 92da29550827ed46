-- The local database (local.sdf beside TrackMe.exe): the tables and columns that the program's SQL uses.
CREATE TABLE Trips (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name NVARCHAR(100) NOT NULL);
CREATE TABLE Icons (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name NVARCHAR(100) NOT NULL, URL NVARCHAR(255));
CREATE TABLE Positions (ID INTEGER PRIMARY KEY AUTOINCREMENT, FK_Trips_ID INTEGER REFERENCES Trips(ID),
    FK_Icons_ID INTEGER REFERENCES Icons(ID), Latitude FLOAT, Longitude FLOAT, Speed FLOAT, Altitude FLOAT,
    DateAdded DATETIME, DateOccurred DATETIME, Comments NVARCHAR(255), ImageURL NVARCHAR(255));
CREATE TABLE Offline (ID INTEGER PRIMARY KEY AUTOINCREMENT, TripName NVARCHAR(100), Latitude FLOAT, Longitude FLOAT,
    Speed FLOAT, Altitude FLOAT, DateAdded DATETIME, DateOccurred DATETIME, IconName NVARCHAR(100),
    Comments NVARCHAR(255), ImageURL NVARCHAR(255));
CREATE TABLE GeoFence (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name NVARCHAR(100) NOT NULL, Enabled BIT NOT NULL DEFAULT 0,
    Latitude FLOAT, Longitude FLOAT, FireOutside BIT NOT NULL DEFAULT 0, SendEmail BIT NOT NULL DEFAULT 0,
    Email NVARCHAR(255), Distance FLOAT NOT NULL DEFAULT 10, Comments NVARCHAR(255), Notified BIT NOT NULL DEFAULT 0,
    SendSMS BIT NOT NULL DEFAULT 0, SMS NVARCHAR(50));
INSERT INTO Icons (Name, URL) VALUES ('Car', 'http://maps.google.com/mapfiles/kml/pal4/icon54.png');
INSERT INTO Icons (Name, URL) VALUES ('Home', 'http://maps.google.com/mapfiles/kml/pal3/icon56.png');
INSERT INTO Icons (Name, URL) VALUES ('Camera', 'http://maps.google.com/mapfiles/kml/pal4/icon46.png');
