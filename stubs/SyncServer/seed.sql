-- Demo data of the sync server replacement: one company (Az 1), agent 001 (password demo), warehouse 1.
-- The sync bookkeeping tables (as the device makes them).
CREATE TABLE [SysSyncConflict]([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [SessionId] varchar(50) NOT NULL COLLATE NOCASE, [SyncDataId] bigint NOT NULL, [PartId] varchar(32) NULL COLLATE NOCASE, [Tabella] varchar(20) NULL COLLATE NOCASE, [DataIns] datetime NULL, [ErrCod] int NULL, [ErrMes] varchar(100) NULL COLLATE NOCASE, [Dati] text NULL);
CREATE TABLE [SysSyncData]([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [PubId] smallint NOT NULL, [Tabella] varchar(20) NOT NULL COLLATE NOCASE, [GuidRec] uniqueidentifier NOT NULL, [VerRec] bigint NULL, [PrecVerRec] bigint NULL, [DataIns] datetime NOT NULL, [Oper] tinyint NOT NULL, [Transact] int NULL, [ConflictId] bigint NULL, [Data] varchar(512) NULL COLLATE NOCASE);
CREATE TABLE [SysSyncSub]([PartId] varchar(32) NOT NULL PRIMARY KEY COLLATE NOCASE, [Guid] uniqueidentifier NOT NULL, [StaRec] tinyint NULL, [DataIns] datetime NULL, [DataMod] datetime NULL, [UidIns] varchar(20) NULL COLLATE NOCASE, [UidMod] varchar(20) NULL COLLATE NOCASE, [PubId] smallint NULL, [DataScad] datetime NULL);
CREATE TABLE [SysSyncSubState]([PartId] varchar(32) NOT NULL COLLATE NOCASE, [Tabella] varchar(20) NOT NULL COLLATE NOCASE, [Guid] uniqueidentifier NOT NULL, [StaRec] tinyint NULL, [DataIns] datetime NULL, [DataMod] datetime NULL, [UidIns] varchar(20) NULL COLLATE NOCASE, [UidMod] varchar(20) NULL COLLATE NOCASE, [UltSyncDataId] bigint NULL, [UltDataSync] datetime NULL, CONSTRAINT PK_SysSyncSubState PRIMARY KEY([PartId], [Tabella]));
-- Columns of the company's database that the publication's filters read and the device does not keep.
ALTER TABLE Anag ADD COLUMN VisMob tinyint NULL;
-- The company, its agent (password "demo"), warehouse, VAT codes, payment terms, price list.
INSERT INTO TbAziende (Cod, Guid, StaRec, VerRec, Des) VALUES (1, lower(hex(randomblob(16))), 0, 1, 'Demo Distribuzione S.r.l.');
INSERT INTO TbAgenti (Az, Cod, Guid, StaRec, VerRec, Des, UserName, Password, CodMag, PropSerie, GiorniDoc, PrivDoc, PrivGeAnagra, PrivGeArticoli, PrivGeSca, PrivVisSca, PrivChiam, PrivGeAtt, PrivGeCont, PrivTipiDoc)
  VALUES (1, '001', lower(hex(randomblob(16))), 0, 1, 'Mario Rossi', 'mrossi', 'demo', 1, 'A', 30, 1, 1, 1, 1, 1, 1, 1, 1, 'OC;DDT;FT');
INSERT INTO TbAgentiRel (Az, CodPadre, CodFiglio, Guid, StaRec, VerRec) VALUES (1, '001', '001', lower(hex(randomblob(16))), 0, 1);
INSERT INTO TbMag (Az, Cod, Guid, StaRec, VerRec, Des) VALUES (1, 1, lower(hex(randomblob(16))), 0, 1, 'Magazzino centrale');
INSERT INTO TbIva (Az, Cod, Guid, StaRec, VerRec, Des, Aliq) VALUES (1, '22', lower(hex(randomblob(16))), 0, 1, 'IVA 22%', 22), (1, '10', lower(hex(randomblob(16))), 0, 1, 'IVA 10%', 10);
INSERT INTO TbPaga (Az, Cod, Guid, StaRec, VerRec, Des) VALUES (1, 'RB30', lower(hex(randomblob(16))), 0, 1, 'Ri.Ba. 30 gg'), (1, 'RIM', lower(hex(randomblob(16))), 0, 1, 'Rimessa diretta');
INSERT INTO TbListini (Az, Cod, Guid, StaRec, VerRec, Des) VALUES (1, '1', lower(hex(randomblob(16))), 0, 1, 'Listino base');
INSERT INTO TbDocTipo (Az, Cod, Guid, StaRec, VerRec, Des, VisMob) VALUES (1, 'OC', lower(hex(randomblob(16))), 0, 1, 'Ordine cliente', 1), (1, 'DDT', lower(hex(randomblob(16))), 0, 1, 'Documento di trasporto', 1), (1, 'FT', lower(hex(randomblob(16))), 0, 1, 'Fattura', 1);
INSERT INTO TbNum (Az, Tipo, Cod1, Cod2, Cod3, Guid, StaRec, VerRec, Nr) VALUES (1, 'DO', 'OC', 'A', 2026, lower(hex(randomblob(16))), 0, 1, 1);
INSERT INTO TbTipiAtt (Az, Cod, Guid, StaRec, VerRec, Des) VALUES (1, 1, lower(hex(randomblob(16))), 0, 1, 'Visita');
-- Customers with a shipping address, articles with units, barcode and price, stock.
INSERT INTO Anag (Az, Tipo, Cod, Guid, StaRec, VerRec, RagSoc, Ind, Cap, Citta, Prov, ParIva, CodPag, CodList, CodIva, CodAge, Tel, Email, VisMob)
  VALUES (1, 'C', 1, lower(hex(randomblob(16))), 0, 1, 'Bar Centrale di Bianchi', 'Via Roma 1', '20100', 'Milano', 'MI', '01234567890', 'RB30', '1', '22', '001', '02 1234567', 'bar@example.com', 1),
         (1, 'C', 2, lower(hex(randomblob(16))), 0, 1, 'Alimentari Verdi', 'Corso Italia 5', '10100', 'Torino', 'TO', '09876543210', 'RIM', '1', '22', '001', '011 7654321', 'verdi@example.com', 1),
         (1, 'C', 3, lower(hex(randomblob(16))), 0, 1, 'Ristorante Da Gino', 'Piazza Duomo 3', '50100', 'Firenze', 'FI', '11223344556', 'RB30', '1', '10', '001', '055 112233', 'gino@example.com', 1);
INSERT INTO AnagDest (Az, AnaTipo, AnaCod, Cod, Guid, StaRec, VerRec, RagSoc, Ind, Cap, Citta, Prov)
  VALUES (1, 'C', 1, 'MAG', lower(hex(randomblob(16))), 0, 1, 'Bar Centrale - magazzino', 'Via Po 10', '20100', 'Milano', 'MI');
INSERT INTO Articoli (Az, Cod, Guid, StaRec, VerRec, Des, CodUm, CodIva)
  VALUES (1, 'CAFFE1', lower(hex(randomblob(16))), 0, 1, 'Caffè in grani 1 kg', 'KG', '22'),
         (1, 'ZUCC05', lower(hex(randomblob(16))), 0, 1, 'Zucchero bustine (conf. 500)', 'CF', '10'),
         (1, 'ACQ05', lower(hex(randomblob(16))), 0, 1, 'Acqua minerale 0,5 l', 'PZ', '22');
INSERT INTO ArticoliUm (Az, CodArt, CodUm, Guid, StaRec, VerRec) VALUES (1, 'CAFFE1', 'KG', lower(hex(randomblob(16))), 0, 1), (1, 'ZUCC05', 'CF', lower(hex(randomblob(16))), 0, 1), (1, 'ACQ05', 'PZ', lower(hex(randomblob(16))), 0, 1);
INSERT INTO Barcode (Az, Code, Guid, StaRec, VerRec, CodArt) VALUES (1, '8001234567890', lower(hex(randomblob(16))), 0, 1, 'CAFFE1');
INSERT INTO Listini (Az, CodArt, AnaTipo, AnaCod, Cod, CodUm, CodClsAna, CodClsArt, DaData, AData, AQta, Guid, StaRec, VerRec, Prz)
  VALUES (1, 'CAFFE1', '', 0, '1', 'KG', '', '', '2000-01-01 00:00:00', '2099-12-31 00:00:00', 999999, lower(hex(randomblob(16))), 0, 1, 18.5),
         (1, 'ZUCC05', '', 0, '1', 'CF', '', '', '2000-01-01 00:00:00', '2099-12-31 00:00:00', 999999, lower(hex(randomblob(16))), 0, 1, 6.2),
         (1, 'ACQ05', '', 0, '1', 'PZ', '', '', '2000-01-01 00:00:00', '2099-12-31 00:00:00', 999999, lower(hex(randomblob(16))), 0, 1, 0.35);
INSERT INTO ProgrArt (Az, CodArt, Guid, StaRec, VerRec, OAPQtaMag, CostUlt) VALUES (1, 'CAFFE1', lower(hex(randomblob(16))), 0, 1, 120, 11.2), (1, 'ACQ05', lower(hex(randomblob(16))), 0, 1, 600, 0.12);
-- A payment due, a CRM activity and a service call.
INSERT INTO Scaden (Az, AnaTipo, AnaCod, Anno, Serie, Num, Rata, Guid, StaRec, VerRec, Tipo, DataFat, TotFat, DataScad, Imp, Saldo)
  VALUES (1, 'C', 1, 2026, 'A', 15, 1, lower(hex(randomblob(16))), 0, 1, 1, '2026-11-30 00:00:00', 250.40, '2026-12-31 00:00:00', 250.40, 'N');
INSERT INTO Attiv (Az, PartId, Cod, Guid, StaRec, VerRec, CodAge, CodTipoAtt, Des, Luogo, DataPre, TempPre)
  VALUES (1, '001', 1, lower(hex(randomblob(16))), 0, 1, '001', 1, 'Presentazione nuovo listino', 'Torino', '2026-12-15 10:00:00', 60);
INSERT INTO Chiamate (Az, PartId, Nr, Guid, AnaTipo, AnaCod, StaRec, VerRec, CodAge, Motivo, Data, Stato)
  VALUES (1, '001', 1, lower(hex(randomblob(16))), 'C', 3, 0, 1, '001', 'Macchina caffè non eroga', '2026-12-10 09:00:00', 0);
-- Options: tracking of the changes made here (they go to the devices on their next sync).
INSERT INTO Opzioni (Id, Guid, StaRec, VerRec, Fam, Nome, Area, Azienda, Val) VALUES (1, lower(hex(randomblob(16))), 0, 1, 'SYS', 'BriraRa.Tracking.Enable', '', 1, 'true');
